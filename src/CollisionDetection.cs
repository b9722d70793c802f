using UnityEngine;

/// <summary>
/// Tracks the most imminent collision among the colliders passed to detectTarget, then turns it
/// into a steering acceleration. Use one instance per frame, since the best candidate is never
/// reset.
/// </summary>
public class CollisionDetection {

	// keep track of which part of the world the animal is in
	private CurrentWorldState curWorld;

	// keep track of the object which will use this
	private GameObject gameObject;

	// used for calculating the most imminent collision
	private Collider colTarget;
	private float colMinSeperation;
	private float colDistance;
	private Vector3 colRelativePos = Vector3.zero;
	private Vector3 colRelativeVel = Vector3.zero;

	// what time is the closest collision?
	private float shortestTime = 100.0f;
	// avoidance velocity determined from collision avoidance algorithm
	private Vector3 avoidVelocity = Vector3.zero;
	private const float ALERT_RADIUS = 5.0f;

	// constructor
	public CollisionDetection( CurrentWorldState curWorld, GameObject gameObject)
	{
		this.curWorld = curWorld;
		this.gameObject = gameObject;
	}

	// detect if the collider c should be the target for collision avoidance
	public void detectTarget(Collider c, float distance)
	{
		// if the object detected isn't another animal, then ignore it
		if( c.gameObject.tag != "animal" || distance > ALERT_RADIUS ) 
		{ 
			// Any non-animal or far collider clears the shared target, even if an earlier call set
			// it.
			curWorld.target = null;
			return;
		}

		// get the relative position and velocity of the collider
		Vector3 relativePos = c.transform.position - gameObject.transform.position;
		Vector3 relativeVel = c.rigidbody.velocity - gameObject.rigidbody.velocity;
		float relativeSpeed = relativeVel.magnitude;

		// work out when the collider and this animal will be closest to each other
		float timeTillCollision = -Vector3.Dot(relativePos, relativeVel) / (relativeSpeed * relativeSpeed);

		// find out how close the two objects should get
		float minSeperation = distance - relativeSpeed * timeTillCollision;
		// Pairs expected to stay more than 1.1 units apart are ignored.
		if( minSeperation > 1.1f ) 
		{
			return;
		}

		// this is to find the shortest time in the future when this animal collides with another animal.
		// the only way it wouldn't collide if this was true is if the animal is passing
		if( timeTillCollision > 0 && timeTillCollision < shortestTime )
		{
			shortestTime = timeTillCollision;
			colTarget = c;							// The nearest animal to collide with
			colMinSeperation = minSeperation;		// how close will the two animals be
			colDistance = distance;					// what's the distance between the two animals
			colRelativePos = relativePos;			// What is the relative position of other animal
			colRelativeVel = relativeVel;			// What is the relative velocity of other animal
		}
	}

	// calculate the collision avoidance, using the closest colliding object, returning the velocity required
	// to avoid it
	public Vector3 calcAvoidance( float maxAcc )
	{
		// if there is something good to use calculate the avoidance
		if( colTarget != null )
		{
			// if the animal is too close already, don't bother trying to predict future positions
			if( colMinSeperation <= 0 || colDistance < 1 )
			{
				avoidVelocity = gameObject.transform.position - colTarget.transform.position;
			}
			// otherwise move away from the predicted future position of the other animal
			else
			{
				avoidVelocity = Vector3.zero - ( colRelativePos + colRelativeVel * shortestTime);
			}

			// set the velocity to the maximum acceleration untis away from the target
			avoidVelocity.Normalize();
			// Always exactly maxAcc long when a target exists.
			avoidVelocity *= maxAcc;

			curWorld.target = colTarget;
		}
		else
		{
			curWorld.target = null;
		}

		// finally return the avoidance velocity (which is 0,0,0 if there is no collider)
		return avoidVelocity;
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
}
