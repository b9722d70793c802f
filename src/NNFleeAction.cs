/*
 * Pushes the animal straight away from the enemy picked in prepare, with a push of size maxAcc and
 * speed capped at maxSpeed. With no enemy it brakes until nearly still, then stops outright.
 */
using System;
using UnityEngine;

public class NNFleeAction : NNAction
{
	//Max allowed speed
	private float maxSpeed;
	//Max allowed acceleration
	private float maxAcc ;

	//Fleeing
   	private Vector3 fleeVelocity;

	//Target
   	private Collider target ;

	//Constructor
   	public NNFleeAction(GameObject gameObject, float maxSpeed, float maxAcc) : base(gameObject)
   	{
   		this.maxSpeed = maxSpeed;
   		this.maxAcc = maxAcc ;
   		target = null ;
   	}
    
    public override void prepare()
    {
    	// Picked once per prepare, so execute keeps fleeing the same collider until prepare runs
    	// again.
    	target = gameObject.GetComponent<AnimalController>().getNearestEnemy();
    }

    public override void finalise()
    {
    }

    public override void execute()
    {
   		if(target!=null)
   		{
   			float distance = Vector3.Distance(gameObject.transform.position, target.transform.position);
   			
		    // Points from the enemy to this object; after scaling its size is maxAcc however close
		    // the enemy is.
		    fleeVelocity = (gameObject.transform.position - target.transform.position);
		    fleeVelocity.Normalize();
		    fleeVelocity *= maxAcc;
		    
		    //As soon as detected..
		    if(gameObject.tag=="animal")
		    {
		    	gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Acceleration);
	        
		    } else if(distance<3.0f)
		    {
		    	// Objects tagged "animal" always take the steady acceleration. Any other tag gets
		    	// an impulse, which is scaled by mass, when the enemy is under 3 units away.
		    	gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Impulse);
		    }else
		    {
			    gameObject.rigidbody.AddForce(fleeVelocity, ForceMode.Acceleration);
		    }
	        	
			if(gameObject.rigidbody.velocity.magnitude > maxSpeed)
			{
				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed);
			}
		}else if(gameObject.rigidbody.velocity.magnitude < 0.1f)
		{
			 // Nearly stopped: a full braking step would overshoot zero, so stop outright.
			 gameObject.rigidbody.velocity = Vector3.zero;
		}else
		{
			 // Brakes by maxAcc against the current motion until the branch above sees speed under
			 // 0.1.
			 Vector3 stopVelocity = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc;
			 gameObject.rigidbody.AddForce(stopVelocity, ForceMode.Acceleration);
		}
	}
}
