/*
 * Chases the nearest mate picked in prepare and breeds on contact. Each execute first checks
 * whether the target is under one unit away and, if the lust check passes, spawns a baby from the
 * parents. It then pushes toward where the target is predicted to be, with a push of fixed size
 * maxAcc and speed capped at maxSpeed.
 */
using System;
using UnityEngine;

//Seek out the nearest mate and breed
public class MateAction : NNAction
{
	//Speed cap for considering the idea of 'ahead' 
	private const float MAX_PREDICTION = 1.0f ;
	
	//Max allowed speed
	private float maxSpeed;
	//Max allowed acceleration
	private float maxAcc ;

	//Seeking
   	private Vector3 chaseVelocity;

	//Target
   	private Collider target ;

	//Constructor
   	public MateAction(GameObject gameObject, float maxSpeed, float maxAcc) : base(gameObject)
   	{
   		this.maxSpeed = maxSpeed;
   		this.maxAcc = maxAcc ;
   		target = null ;
   	}
    
    public override void prepare()
    {
    	// Chosen once per prepare; if it is null, execute does nothing until prepare runs again.
    	target = gameObject.GetComponent<AnimalController>().getNearestMate();
    }
    
    public override void finalise()
    {
    }
    
    public override void execute()
    {
    	//No mates around?
    	if(target==null)
    	{
    		return ;
    	}
    	//Close enough speed approximation assuming the animal turns fast (Not the case)
   		float distance = 0.0f;

		AnimalController chaser = gameObject.GetComponent<AnimalController>();
		Animal chaserDesc = chaser.getAnimalDesc();
		AnimalController escaper = target.gameObject.GetComponent<AnimalController>();
		Animal escaperDesc = escaper.getAnimalDesc();

		//Close enough to breed?
		if(Vector3.Distance(gameObject.transform.position, target.transform.position)<1.0f)
		{
			// The gender-1 animal is passed as mother and only its lust is tested. That is the
			// chaser when the chaser is 1, otherwise the escaper when the chaser is 0.
			if(chaserDesc.gender==1&&chaserDesc.lust>=1.0f)
			{
				spawnNewAnimal(chaser, escaper);
			} else if(chaserDesc.gender==0&&escaperDesc.lust>=1.0f)
			{
				spawnNewAnimal(escaper, chaser);
			}
		}

       	//Predict the relative position upon arrival
   		if(target!=null)
   		{
   			float prediction ;
   			
   			float speed = gameObject.rigidbody.velocity.magnitude ;

   			// Lead time is the smaller of MAX_PREDICTION and distance over speed, so a zero speed
   			// takes the cap instead of dividing by zero.
   			if( speed <= distance / MAX_PREDICTION )
   			{
   				prediction = MAX_PREDICTION ;
   			} else
   			{
   				prediction = distance / speed ;
   			}

   			// The aim point is the target's position plus its velocity times the lead time.
   			// Normalising makes the push maxAcc whatever the gap.
   			chaseVelocity = target.transform.position + target.rigidbody.velocity * prediction - gameObject.transform.position ;
   			chaseVelocity.Normalize();
   			chaseVelocity *= maxAcc;
	   		
			gameObject.rigidbody.AddForce(chaseVelocity, ForceMode.Acceleration) ;

   			if( gameObject.rigidbody.velocity.magnitude > maxSpeed )
   			{
   				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed) ;
   			}
   		}
   	}
    
	private void spawnNewAnimal(AnimalController mother, AnimalController father)
	{
		// The baby appears halfway between the parents, and only the mother has resetLust called.
		Vector3 babyPosition = Vector3.Lerp(mother.transform.position, father.transform.position, 0.5f);
		GameObject baby = GameObject.Instantiate(Resources.Load("prefabs/animal", typeof(GameObject)), babyPosition, Quaternion.identity) as GameObject;
   		baby.GetComponent<AnimalController>().init(mother, father);
   		mother.getAnimalDesc().resetLust() ;
	}
}
