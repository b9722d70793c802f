using UnityEngine;

/**
 * This class represents the chase action. This Action is executed
 * by an attack state and looks through the nearby colliders.
 * If the player is found within two meters then a doFlee event is sent
 * to the animal's FSM. Otherwise the nearest animal is chased, aiming at
 * its predicted position. If there is no animal to chase then the velocity
 * is reduced to a stop and a doIdle event is sent to the animal's FSM.
 */
public class ChaseAction : Action 
{
	private float maxSpeed;
	private float maxAcc;
	private Vector3 chaseVelocity;
	private Collider target;
	private float maxPrediction; // maximum prediction time, used to leed target

	public ChaseAction(GameObject gameObject, float maxSpeed, float maxAcc) : base(gameObject)
	{
		this.maxSpeed = maxSpeed;
		this.maxAcc = maxAcc;
		target = null;
		// Looks at most one second ahead.
		maxPrediction = 1f;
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
	
	// execute the chase action
	public override void execute(CurrentWorldState curWorld, FSMachine fsm)
	{
		// Picks the closest animal every step, so the target can switch between frames.
		target = null;
		float distance = 0.0f;
		
		// loop though all the nearby colliders to see if there is a nice tasty animal nearby
		foreach( Collider col in curWorld.getNearbyColliders())
		{
			Bounds bounds = this.gameObject.collider.bounds;
			distance = Vector3.Distance(bounds.center, col.bounds.center);
			
			// if the player is close, then run away!
			if( col.gameObject.tag == "Player" && distance <= 2.0f )
			{
				curWorld.target = col;
				fsm.sendEvent("doFlee");
				return;
			}
			
			// set the potential target to the animal
			if( col.gameObject.tag == "animal" ) // if the collider is an animal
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
		}
		
		// if there is some prey to target then calculate chase velocity
		if( target != null )
		{
			// use the collider to predict its approximate position rather than using its current position
			// the magnitude of the animal's velocity buys us the speed of the animal	
			float speed = gameObject.rigidbody.velocity.magnitude;
			distance = Vector3.Distance(gameObject.collider.bounds.center, target.collider.bounds.center);
			
			// if moving slow, then predict the far into the future the animal is
			// by the maximum prediction time
			float prediction;
			// When the chaser's speed is too low to cover the distance to the target in
			// maxPrediction, the full second is used. Example: distance 4, speed 2 gives 1 s;
			// speed 8 gives 0.5 s.
			if( speed <= distance / maxPrediction )
			{
				prediction = maxPrediction;
			}
			// otherwise if going faster, then don't go into the future as far
			else
			{
				prediction = distance / speed;
			}
			
			// head for the predicted position of the target
			chaseVelocity = (target.transform.position + target.rigidbody.velocity * prediction) 
					- gameObject.transform.position;
			chaseVelocity.Normalize();
			
			// scale the velocity to the maximum acceleration
			chaseVelocity *= maxAcc;

			// set the target at this point to have a line drawn to it for debugging
			curWorld.target = target;

			// Acceleration mode ignores mass, so every chaser speeds up at the same rate.
			gameObject.rigidbody.AddForce(chaseVelocity, ForceMode.Acceleration);
			
			// limit the speed
			if( gameObject.rigidbody.velocity.magnitude > maxSpeed )
			{
				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed);
			}
		}
		// otherwise if there is no prey to chase then exert a velocity to stop the object
		else
		{
			// Under 0.1 counts as stopped and hands control back to idle.
			if( gameObject.rigidbody.velocity.magnitude < 0.1f )
			{
				// stop exerting force on the object as it's pretty much stopped
				fsm.sendEvent("doIdle");
				return;
			}
			// Braking uses the full maxAcc against the current velocity.
			Vector3 stopVelocity = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc;
			gameObject.rigidbody.AddForce(stopVelocity, ForceMode.Acceleration);
		}
	}
}
