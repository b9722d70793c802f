using System ;
using System.Collections.Generic ;
using UnityEngine ;

//Follow the herd
public class HerdAction : NNAction
{
	//Attempts to mimic the actions of the NNs in the herd this animal observes around
	//These values do not change in game
	private float speed = 1.0f ;
	/// <summary>
	/// Separation is weighted highest so avoiding crowding wins over cohesion and following.
	/// </summary>
	private float cohesionWeight = 3.0f ;
	private float separationWeight = 15.0f ;
	private float alignWeight = 2.0f ;
	private float myTargetWeight = 5.0f ;
	//Radii in which rule conditions take effect
	private float separationGroupRadius = 2.5f ;
	private float cohesionGroupRadius = 10.0f ;
	private float alignGroupRadius = 10.0f ;
	private float followRadius = 10.0f ;
	/// <summary>
	/// Static, so changing it affects every herd action at once.
	/// </summary>
	public static float radius = 10.0f ;

	//Controls attempts to stick to close neighbours
	private float timerDelayMin = 0.3f ;
	private float timerDelayMax = 0.7f ;
	
	private bool debugging = false ;

	//My target to follow
	private Vector3 target ;

	//Directions that help me move within the flock
	private Vector3 flockCenter ;
	private Vector3 flockVelocity ;
	private Vector3 flockSeparation ;

	//Control for throttling flock following calculations
	private float refreshTimer ;
	
	//Local copy of nearby animals to consider
	private Collider[] closeBoids ;
	
	//Other useful references
	//Local player object if able to see it validly
	private Collider playerObject ;
	
	//Constructor
	public HerdAction( GameObject gameObject ) : base( gameObject )
	{
	}
	//Always called before executing the action.Setup related things
	public override void prepare()
	{
		closeBoids = gameObject.GetComponent<AnimalController>().getCloseBoids() ;
		trimNearbyColliders(radius) ;
	}

	//Cleanup
	public override void finalise()
	{
		if( debugging )
		{
			UnityEngine.Debug.Log( gameObject.name + ": FOLLOW finalise - target " + target.x + ", " + target.z + " and i'm at " + gameObject.transform.position.x + ", " + gameObject.transform.position.z ) ;
		}

		gameObject.rigidbody.velocity = new Vector3(0,0,0) ;
	}
	//Checks whether this animal is very close to its target position
	private bool hasArrived()
	{
		if( Vector3.Distance( gameObject.transform.position, target ) < 1.0f )
		{
			return true ;

		} else
		{
			return false ;
		}
	}

	//Throttle decision updates because it's too spammy
	private bool checkTimer()
	{
		// Each call draws a new random delay of 0.3 to 0.7 seconds, so the update rate varies and
		// herd members do not act in lockstep.
		float deltaTime = Time.time - refreshTimer ;
		if( deltaTime > UnityEngine.Random.Range(timerDelayMin, timerDelayMax) )
		{
			refreshTimer = Time.time ;
			return true ;
		}
		return false ;
	}

				
	//Main control
	public override void execute()
	{
		if( !checkTimer() )
		{
			// Between refreshes no force is applied, and the rigidbody keeps its last velocity.
			return ;
		}

		//Reset to be safe
		playerObject = null ;
		//Look through the nearby objects
		closeBoids = gameObject.GetComponent<AnimalController>().getCloseBoids() ;
		trimNearbyColliders(radius) ;
		if( debugging )
		{
			UnityEngine.Debug.Log( "EXEC boids trimmed.\t" + "remaining: " + closeBoids.Length ) ;
		}
		
		// FindWithTag returns null when no object has the Player tag, and this line would then
		// throw.
		if( (GameObject.FindWithTag("Player").transform.position - gameObject.transform.position).magnitude > followRadius )
		{
			if( debugging )
				UnityEngine.Debug.Log( gameObject.name + " left flock!" ) ;
			//player is too far
			return ;
		}

		updateFlockValues() ;

		// Fly towards the guidance point relative to the flock.
		Vector3 steerVector = steer() ;
		// The extra factor of 5 scales the compound steering before it is applied as acceleration.
		steerVector *= 5 ;
		gameObject.rigidbody.AddForce( steerVector, ForceMode.Acceleration ) ;
		
		// Make sure the velocity is clamped.
		gameObject.rigidbody.velocity = Vector3.ClampMagnitude( gameObject.rigidbody.velocity, speed ) ;
	}

	//Updates the heading rule for obeying flocking
	private void updateFlockValues()
	{
		//Trackers on neighbour counts
		int flockMemberCount = 0 ;
		int followmateCount = 0 ;
		int tooCloseCount = 0 ;
		
		//Variables used for calculating the values of the rules
		//Averaged central position and heading of the in-radius boids
		flockCenter = new Vector3( 0.0f, 0.0f, 0.0f ) ;
		flockVelocity = new Vector3( 0.0f, 0.0f, 0.0f ) ;
		//The 'avoid neighbours aggresively' rule of the flock
		flockSeparation = new Vector3( 0.0f, 0.0f, 0.0f ) ;

		//Look through visible close neighbours that include actual followmates and the player
		foreach( Collider boid in closeBoids )
		{
			//Distance between the two boids
			float distance = Vector3.Distance( gameObject.collider.bounds.center, boid.bounds.center ) ;
			
			if( debugging )
			{
				UnityEngine.Debug.Log( distance + " dist " + cohesionGroupRadius + " corad" ) ;
			}
			//cohesion
			if( distance > 0.0f && distance < cohesionGroupRadius )
			{
				//Get boid position
				flockCenter += boid.transform.position ;
				flockMemberCount ++ ;

				if( debugging )
				{
					UnityEngine.Debug.Log( flockMemberCount + " NAME " + boid.name + " center" + flockCenter ) ;
				}
			}
			
			//align
			if( distance > 0.0f && distance < alignGroupRadius )
			{
				//Get boid heading
				flockVelocity += boid.rigidbody.velocity ;
				followmateCount ++ ;
			}
			if( distance > 0.0f && distance < separationGroupRadius )
			{
				//separation
				Vector3 delta = gameObject.collider.bounds.center - boid.bounds.center ;
				// Each delta points away from a neighbour, so the average pushes this animal
				// apart.
				flockSeparation += delta ;
				tooCloseCount ++ ;
			}
		}
		
		//Rule values after considering neighbour aspects
		//With no members there is no centre to steer to
		flockCenter = -1 * ( gameObject.transform.position - (flockMemberCount <= 0 ? gameObject.transform.position : flockCenter / flockMemberCount) ) ;
		flockVelocity = followmateCount <= 0 ? flockVelocity : flockVelocity / followmateCount ;
		flockSeparation = tooCloseCount <= 0 ? flockSeparation : flockSeparation / tooCloseCount ;

		if( debugging )
		{
			Debug.DrawLine( gameObject.transform.position, gameObject.transform.position + flockCenter, UnityEngine.Color.red ) ;
		}
	}


	#region Movement functions
	//Basic steering based upon the rule values
	private Vector3 steer()
	{
		//Central position of the flock
		Vector3 cohesionVector = flockCenter ;

		if( debugging )
		{
			UnityEngine.Debug.Log( "flockcenter: " + flockCenter + " localpos " + gameObject.transform.position ) ;
		}
			
		//Heading of the flock
		Vector3 alignVector = flockVelocity - gameObject.rigidbody.velocity ;
		//Trying to separate from other boids
		Vector3 separationVector = flockSeparation ;
		//Of cause it still behaves like an animal
		Vector3 noiseVector = new Vector3( UnityEngine.Random.value * 2 - 1, UnityEngine.Random.value * 2 - 1, UnityEngine.Random.value * 2 - 1 ) ;
		
		//Following the player - will trend towards staying near the player
		Vector3 targetVector ;
		if( playerObject != null )
		{
			targetVector = playerObject.bounds.center - gameObject.transform.position ;
		} else
		{
			targetVector = Vector3.zero ;
		}
		//The compound vector
		Vector3 steerVector = cohesionWeight * cohesionVector + alignWeight * alignVector + separationWeight * separationVector + myTargetWeight * targetVector + noiseVector ;
		
		return steerVector ;
	}
	#endregion
	
	//Strip away nearby objects that are not to be considered a part of the swarm
	private void trimNearbyColliders(float radius)
	{
		// A copy is filtered because Unity returns arrays of fixed length; removing from the end
		// keeps earlier indices valid.
		List<Collider> nearbyColliders = new List<Collider>( closeBoids ) ;
		//Iterate backwards through the nearby colliders so that removal is safe
		for( int index = nearbyColliders.Count - 1 ; index >= 0 ; index-- )
		{
			Collider col = nearbyColliders[index] ;
			//Animals are destroyed and the reference turns out null so they get excluded from consideration
			if( col == null )
			{
				nearbyColliders.RemoveAt(index) ;
				continue ;
			}
			
			float dist = Vector3.Distance( gameObject.transform.position, col.bounds.center ) ;
			//Skip this animal's own collider
			if( col == gameObject.collider )
			{
				nearbyColliders.RemoveAt(index) ;
				
			} else if( dist > radius )
			{
				nearbyColliders.RemoveAt(index) ;
				
			} else if( col.gameObject.tag == "Player" && dist < followRadius )
			{
				//The player is not flocked with, but moved towards
				if( debugging )
				{
					UnityEngine.Debug.Log( col.gameObject.name + " found uyo") ;
				}
				playerObject = col ;

			} else if( col.gameObject.tag != "animal" )
			{
				nearbyColliders.RemoveAt(index) ;
			}
		}
		closeBoids = nearbyColliders.ToArray() ;
	}

	//Decides at random whether to leave the flock
	private bool randomLeaveFlock()
	{
		float distance ;
		//Small number!
		float probability = 2.0f ;

		if( playerObject == null )
		{
			// With no player seen, leaving is always chosen.
			return true ;
		}

		distance = Vector3.Distance( gameObject.collider.bounds.center, playerObject.collider.bounds.center ) ;

		//You might have gotten an urge to fly the coop
		if( distance > 0.5f * followRadius && UnityEngine.Random.Range(0,100) < probability )
		{
			if( debugging )
				UnityEngine.Debug.Log( "BREAKOUT!") ;
			return true ;
		}
		
		return false ;
	}
}
