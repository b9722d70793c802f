using UnityEngine;

/**
 * This class represents the flee action. The flee action
 * first detects if there are any nearby enemies. If there are
 * then the action with execute an avoidance velocity. This
 * is represented by the Reynold's collision avoidance technique
 * that involves projecting lines forward based on velocity to
 * determine a potential time to collision.
 */
public class FleeAction : Action 
{
	/// <summary>
	/// Shared by prey fleeing hunters and hunters fleeing the player.
	/// </summary>
	private float maxSpeed;
	private float maxAcc;
	private Vector3 fleeVelocity;
	private Collider target;
	private bool collisionDetection = true;
	
	public FleeAction(GameObject gameObject, float maxSpeed, float maxAcc) : base(gameObject)
	{
		this.maxSpeed = maxSpeed;
		this.maxAcc = maxAcc;
		target = null;
	}
	
	// prepare for action
	public override void prepare(CurrentWorldState curWorld, FSMachine fsm)
	{
		// do nothing to prepare for action
	}
	
	// Finalise action
	public override void finalise(CurrentWorldState curWorld, FSMachine fsm)
	{
		// do nothing to finalise action
	}
	
	// execute the flee action
	public override void execute(CurrentWorldState curWorld, FSMachine fsm) 
	{
		target = null;
		float distance = 2.0f;
		// Made fresh each step so its best-candidate state starts empty.
		CollisionDetection collDetect = new CollisionDetection(curWorld, gameObject);
		
		// loop through each potentially nearby collider to determine if there is any enemies nearby
		foreach( Collider col in curWorld.getNearbyColliders() )
		{
			Bounds bounds = this.gameObject.collider.bounds;
			distance = Vector3.Distance(bounds.center, col.bounds.center);
			
			// Colliders past 6 units count neither as threats nor for avoidance.
			if( distance > 6f ) { continue; }
			
			// if there is a predator or you're a predator, then potentially set to be fleed/killed
			if( (gameObject.tag == "animal" && col.gameObject.tag == "hunter") || 
					(gameObject.tag =="hunter" && col.gameObject.tag == "Player" ) )
			{
				if( target == null )
				{
					target = col;
				}
				else if( distance < Vector3.Distance(gameObject.collider.bounds.center, target.collider.bounds.center))
				{
					target = col;
				}
			}
			
			// detect if an collider needs avoiding for collision avoidance
			if( collisionDetection )
			{
				collDetect.detectTarget(col, distance);
			}
		}
		
		if( target != null )
		{
			// The loop left the last collider's distance; the push below is judged by the target's.
			distance = Vector3.Distance(gameObject.collider.bounds.center, target.collider.bounds.center);
			// calculate the flee velocity by getting the vector from the colliding objects position to this.
			fleeVelocity = gameObject.transform.position - target.transform.position;
			fleeVelocity.Normalize();
			
			// set the velocity to the maximum acceleration units away from the target
			fleeVelocity *= maxAcc;
			
			// set the target at this point to have a line drawn to it for debugging
			curWorld.target = target;
			
			if( this.gameObject.tag == "animal" )
			{
				gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Acceleration);
			}
			else 
			{
				// if the player is close, then switch over to using force
				// (resulting in a sudden increase of the directed acceleration beyond the maxAcc)
				if( distance < 3.0f )
				{
					gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Impulse);
				}
				// otherwise use a slow methodic step to move away from the player
				else 
				{
					gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Acceleration);		
				}
			}
			
			// limit the speed
			if( gameObject.rigidbody.velocity.magnitude > maxSpeed )
			{
				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed);
			}
			
		}
		else
		{
			// if there was no enemy and the animal is not moving, then it needs to be idle
			if( gameObject.rigidbody.velocity.magnitude < 0.1f )
			{
				// stop exerting force on the object as it's pretty much stopped
				fsm.sendEvent("doIdle");
				return;
			}
			Vector3 stopVelocity = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc;
			gameObject.rigidbody.AddForce(stopVelocity, ForceMode.Acceleration);
		}
		
		// if collision detection is being used, then force to avoid other colliders
		if( collisionDetection )
		{
			// Avoidance is added on top of flee or braking and can push the total past maxAcc.
			gameObject.rigidbody.AddForce(collDetect.calcAvoidance(maxAcc), ForceMode.Acceleration);
		}
	}
}
