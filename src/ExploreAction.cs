using System ;
using UnityEngine ;

//Idles around aimlessly                                                                                                                  
public class ExploreAction : NNAction
{
	//Storing idling states
	private const int IDLE = 0 ;
	/// <summary>
	/// The three states run in a cycle: idle, then accelerate for wanderTime, then brake until
	/// nearly stopped, then idle again.
	/// </summary>
	private const int ACCELERATING = 1 ;
	private const int DECELERATING = 2 ;
   
    //Max allowed acceleration
   	private float maxAcc;
    //Max allowed speed
   	private float maxSpeed;
    //Max allowed action time
   	private float maxWanderTime;
    //Max allowed idling time
   	private float maxIdleTime;

    //Current allowed action time
    private float wanderTime;
    //Current allowed idling time
    private float idleTime;

    //Start idling time for comparison
    private float startTime;

    //Current wandering velocity
   	Vector3 wanderVelocity;

    //Flag for idling state
    private int actionFlag;

	//Constructor
   	public ExploreAction(GameObject gameObject, float maxAcc, float maxSpeed, float maxWanderTime, float maxIdleTime) : base(gameObject)
   	{
   		this.maxAcc = maxAcc ;
		this.maxSpeed = maxSpeed ;
		this.maxWanderTime = maxWanderTime ;
		this.maxIdleTime = maxIdleTime ;
	}
    
    public override void prepare()
    {
		//Start idling when the action launches
	   	startIdle();
    }

    public override void finalise()
    {
    }
	
   	//Start wandering around aimlessly!
   	private void startWander()
   	{
   		actionFlag = ACCELERATING ;
		//Relevant variables set up
		wanderTime = UnityEngine.Random.Range(1.0f, maxWanderTime) ;
   		// Only the horizontal plane is used, so y stays zero; a zero vector from both ranges would
   		// normalise to zero and give no push that cycle.
   		wanderVelocity = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), 0.0f, UnityEngine.Random.Range(-1.0f, 1.0f)) ;
   		wanderVelocity.Normalize();
   		// The direction is scaled to maxAcc and applied as an acceleration, not a velocity.
   		wanderVelocity *= maxAcc;
			
		//Timers start
		startTime = Time.fixedTime ;
   	}

   	//Stand still for a while
   	private void startIdle()
   	{
   		actionFlag = IDLE;
		//Relevant variables set up
		idleTime = UnityEngine.Random.Range(0.0f, maxIdleTime) ;

		//Timers start
		startTime = Time.fixedTime ;
   	}

	//Stop and stare
   	private void slowDown()
   	{
   		actionFlag = DECELERATING;
   	}
    
   	//Main control
    public override void execute()
    {
   		switch(actionFlag)
   		{
   			case IDLE:
			   // Zeroing both velocities every idle tick holds the animal in place against
			   // collisions and leftover motion.
			   gameObject.rigidbody.velocity = Vector3.zero ;
			   gameObject.rigidbody.angularVelocity = Vector3.zero ;
			   		
			   //Starting to wander?
			   if(Time.fixedTime - startTime >= idleTime)
			   {
				   startWander();
			   } 
			   
			   break;
			   
			case ACCELERATING:
				gameObject.rigidbody.AddForce(wanderVelocity, ForceMode.Acceleration) ;
				//Speed cap
				if(gameObject.rigidbody.velocity.magnitude >= maxSpeed)
				{
				   // The clamp sets velocity along the chosen wander direction at maxSpeed,
				   // dropping any sideways drift.
				   gameObject.rigidbody.velocity = wanderVelocity.normalized * maxSpeed ;
				}
				//Starting to slow down?
				if(Time.fixedTime - startTime >= wanderTime)
				{
				   slowDown();
				} 

				break;
				
			case DECELERATING:
				//Stopped?
				if(gameObject.rigidbody.velocity.magnitude < 0.1f)
				{
					startIdle() ;
					// Returning skips the braking force on the frame that switches to idle.
					return;
				}
				Vector3 stopVelocity = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc ;
				gameObject.rigidbody.AddForce(stopVelocity, ForceMode.Acceleration) ;

				break;
		}
   	}
}
