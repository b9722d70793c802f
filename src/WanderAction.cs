/*
 * Moves the object in a random horizontal direction for a random time, then brakes and returns to
 * Idle. prepare picks the direction and duration and sets actionFlag to 1. execute first scans the
 * nearby colliders with the same tag rules as IdleAction, then runs a three-phase cycle:
 * accelerate (1), cruise (0), decelerate (-1). An avoidance force from CollisionDetection is added
 * on top.
 */
using UnityEngine;

public class WanderAction : Action
{
    private bool debugging = false;
    private bool collisionDetection = true;
    public WanderAction(GameObject gameObject, float maxAcc, float maxSpeed, float maxTime)
        : base(gameObject) 
    {
        this.maxAcc = maxAcc;
        this.maxSpeed = maxSpeed;
        this.maxTime = maxTime;
    }

    public override void prepare(CurrentWorldState curWorld, FSMachine fsm)
    {
        actionFlag = 1;
        startTime = Time.fixedTime;
        // Lasts between 1 and maxTime seconds, counted from prepare and covering both acceleration
        // and cruising.
        wanderTime = UnityEngine.Random.Range(1.0f, maxTime);
        // y is zero, so wandering stays in the horizontal plane. The vector is then normalized and
        // scaled to maxAcc, making it an acceleration, not a velocity.
        wanderVelocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
        wanderVelocity.Normalize();

        wanderVelocity = wanderVelocity * maxAcc;
    }

    public override void finalise(CurrentWorldState curWorld, FSMachine fsm)
    {
    }

    public override void execute(CurrentWorldState curWorld,FSMachine fsm)
    {
        CollisionDetection collisionSensor = new CollisionDetection(curWorld, gameObject);
        foreach (Collider col in curWorld.getNearbyColliders())
        {
            float distance = Vector3.Distance(col.transform.position, gameObject.transform.position);
            if (gameObject.tag == "hunter")
            {
                if (col.gameObject.tag == "Player" && distance <= 2.0f)
                {
                    curWorld.target = col;
                    fsm.sendEvent("doFlee");
                    return;
                }
                else if (col.gameObject.tag == "animal")
                {
                    fsm.sendEvent("doChase");
                    return;
                }
            }
            else if (gameObject.tag == "animal")
            {
                if (col.gameObject.tag == "hunter" && distance <= 5.0f)
                {
                    fsm.sendEvent("doFlee");
                    return;
                }
                else if (col.gameObject.tag == "Player" && distance < 5.0f)
                {
                    if (debugging) Debug.Log("dofollow");
                    fsm.sendEvent("doFollow");
                    return;
                }
            }

            if (collisionDetection)
            {
                // Every scanned collider and its distance is fed to the sensor created this tick,
                // unless a reaction returned first.
                collisionSensor.detectTarget(col, distance);
            }

        }


        switch (actionFlag) {
            case 0:          
				// Hold constant velocity until the wander time runs out
				if(Time.fixedTime - startTime >= wanderTime)
				{
					actionFlag = -1;
					break;
				}
				else
				{
					// Sets the velocity directly to exactly maxSpeed along the chosen direction.
					gameObject.rigidbody.velocity = wanderVelocity.normalized * maxSpeed;
					break;
				}	
			case 1:					

				// Accelerate to constant velocity
				// Check if velocity has been reached
				if(Time.fixedTime - startTime >= wanderTime)
				{
					actionFlag = -1;
					break;
				}
				// With maxAcc and maxSpeed both 2, as HunterController passes them, the body
				// passes 2 units per second after about a second of pushing and switches to
				// cruising.
				if (gameObject.rigidbody.velocity.magnitude > maxSpeed) 
					{
						actionFlag = 0;
						break;
					}
				else {
					gameObject.rigidbody.AddForce(wanderVelocity, ForceMode.Acceleration);
					break;
				}
			case -1:
					// Below 0.1 units per second the object counts as stopped and sends doIdle.
					// Returning here also skips the avoidance force.
					if(gameObject.rigidbody.velocity.magnitude < 0.1f )
					{
						fsm.sendEvent("doIdle");
						return;
					}

					// Decelerate
					
					Vector3 deceleration = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc;
					gameObject.rigidbody.AddForce(deceleration, ForceMode.Acceleration);
					break;
		 }

         if (collisionDetection)
         {
             gameObject.rigidbody.AddForce(collisionSensor.calcAvoidance(maxAcc), ForceMode.Acceleration);
         }
    }
    private float maxAcc;
    private float maxSpeed;
    private float maxTime;
    private float startTime;
    private float wanderTime;
    private Vector3 wanderVelocity;
    private int actionFlag;
}
