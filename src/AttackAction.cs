/*
 * Steers its object toward the nearest enemy reported by AnimalController, aiming at where that
 * enemy will be rather than where it is. prepare picks the target once. Each execute then pushes
 * the body toward the predicted spot at maxAcc and caps its speed at maxSpeed. With no target, no
 * force is applied.
 */
using UnityEngine;

public class AttackAction : NNAction
{
	
	public AttackAction(GameObject gameObject, float maxSpeed, float maxAcc):base(gameObject)
	{
		this.maxSpeed = maxSpeed;
		this.maxAcc = maxAcc;
        this.target = null;
	}

	public override void prepare()
	{
        target = gameObject.GetComponent<AnimalController>().getNearestEnemy();
    }

	public override void finalise()
	{
		
	}

	public override void execute()
	{
        if (target != null)
        {
            float speed = gameObject.rigidbody.velocity.magnitude;
            float timeToCatch;
            // An attacker too slow to cover the distance within MAX_PREDICTION leads the target by a
            // second, a faster one by its time to reach it.
            float distance = Vector3.Distance(gameObject.transform.position, target.transform.position);
            if (speed <= distance / MAX_PREDICTION)
            {
                timeToCatch = 1.0f;
            }
            else
            {
                timeToCatch = distance / speed;
            }

            // prediction
            chaseVelocity = target.transform.position + target.rigidbody.velocity * timeToCatch - gameObject.transform.position;
            // Worked example: at distance 10 and speed 20 the lead time is 0.5, so the aim point
            // is the target's position plus half its velocity. Only the direction of the offset
            // survives before scaling.
            chaseVelocity.Normalize();
            chaseVelocity = chaseVelocity * maxAcc;

            gameObject.rigidbody.AddForce(chaseVelocity, ForceMode.Acceleration);
            if (gameObject.rigidbody.velocity.magnitude > maxSpeed)
            {
                gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed);
            }
        }
	}

    public Collider getTarget()
    {
        return target;
    }
	
	// Predictor
	private const float MAX_PREDICTION = 1.0f;

	private float maxSpeed;
	private float maxAcc;
	
	private Vector3 chaseVelocity;
    private Collider target;

}
