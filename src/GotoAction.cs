using System;
using UnityEngine;

//Goto a specific waypoint corresponding to local flag
public class GotoAction : NNAction
{
	//Path from startPoint to destination
	private Connection[] pathway ;

	//Max allowed speed
	private float maxSpeed;
	//Max allowed acceleration
	private float maxAcc ;

	//Local index for arriving action
	private int pathIndex;

   	//Velocity storage
   	private Vector3 moveVelocity;

	//Start and end waypoint
	private Waypoint startPoint;
	private Waypoint destination;
	
	//Distance to a waypoint within which this object is regarded to be so close that it can try going to the next
	private float checkPointRadius ;
	/// <summary>
	/// While true, the animal first heads to the start of the first connection before following the
	/// to-waypoints.
	/// </summary>
	private bool firstStep = true ;

	//Constructor
   	public GotoAction(GameObject gameObject, float maxSpeed, float maxAcc, Waypoint startPoint, Waypoint destination) : base(gameObject)
   	{
   		//Object specs
   		this.maxSpeed = maxSpeed;
   		this.maxAcc = maxAcc ;
		//Waypoints
   		this.startPoint = startPoint;
   		this.destination = destination ;

   		//Checkpoint radius around any waypoint
   		checkPointRadius = 2.0f;
   	}

    public override void prepare()
    {
    	pathIndex = 0 ;
		firstStep = true ;
		checkPointRadius = 2.0f ;
		// The path is recomputed on every prepare, so a reused action always restarts from
		// startPoint.
		pathway = Pathfind.AStar(startPoint, destination) ;
    }
    
	//Cleaning up
    public override void finalise()
    {
    	pathway = null;
    	pathIndex = 0;
    }
    
   	//Attempt to head towards the next currently aiming waypoint
   	//Terminates when close to the waypoint
   	public override void execute()
   	{
		//No path found? Just to be safe..
		if(pathway==null)
		{
			return ;	
		}
		
		//Pathway unfinished
   		if(pathIndex < pathway.Length)
   		{
			Waypoint currentGoal ;
			if(firstStep)
			{
				currentGoal = pathway[pathIndex].getFromWaypoint() ;
			}else
			{
				currentGoal = pathway[pathIndex].getToWaypoint() ;
			}

   			//Go towards this waypoint
   			moveVelocity = currentGoal.transform.position - gameObject.transform.position ;
   			moveVelocity.Normalize() ;
   			moveVelocity *= maxAcc ;
   			gameObject.rigidbody.AddForce(moveVelocity, ForceMode.Acceleration) ;

   			//Speed cap
   			if(gameObject.rigidbody.velocity.magnitude > maxSpeed)
   			{
   				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed) ;
   			}

			//Close enough?
   			if(Vector3.Distance(currentGoal.transform.position, gameObject.transform.position) < 2.0f)
   			{
   				//"Checked in"
				if(firstStep)
				{
					firstStep = false ;
				}else
				{
		   			// Once pathIndex reaches pathway.Length the else branch brakes the animal to a
		   			// stop.
		   			pathIndex ++ ;
		   		}
   			}
   		}
   		else
   		{
   			//Reached destination! Brake until the velocity is lost
   			if(gameObject.rigidbody.velocity.magnitude < 0.1f)
   			{
   				// Below 0.1 no braking is applied, avoiding a jitter around zero.
   				return;
   			}
   			Vector3 resetVelocity = (Vector3.zero - gameObject.rigidbody.velocity).normalized * maxAcc;
   			gameObject.rigidbody.AddForce(resetVelocity, ForceMode.Acceleration);

   		}
   	}
	
	//Same main control but when the reference frame is unable to call the finalise function
	public bool checkExecute()
	{
		if(pathway == null)
		{
			//The meaningless action
			return true ;
		}
		//Pathway unfinished
   		if(pathIndex < pathway.Length)
   		{
			Waypoint currentGoal ;
			if(firstStep)
			{
				currentGoal = pathway[pathIndex].getFromWaypoint() ;
			}else
			{
				currentGoal = pathway[pathIndex].getToWaypoint() ;
			}
   			//Go towards the waypoint
   			moveVelocity = currentGoal.transform.position - gameObject.transform.position ;
   			moveVelocity.Normalize() ;
   			moveVelocity *= maxAcc ;
   			gameObject.rigidbody.AddForce(moveVelocity, ForceMode.Acceleration) ;
   			//Speed cap
   			if(gameObject.rigidbody.velocity.magnitude > maxSpeed)
   			{
   				gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, maxSpeed) ;
   			}

			//On the final stretch? Get closer before checking in
			if(pathIndex == pathway.Length-1)
			{
				// The radius stays at 0.5 until prepare resets it to 2.0, so later legs of a
				// reused action would keep it.
				checkPointRadius = 0.5f ;
			}

			//Close enough to check in?
   			if(Vector3.Distance(currentGoal.transform.position, gameObject.transform.position) < checkPointRadius)
   			{
				if(firstStep)
				{
					firstStep = false ;
				}else
				{
		   			pathIndex ++ ;
		   		}
   			}
   		}else
			{
				//We're here
				return true; 
			}

		// Draws the whole path in the editor every call while travelling.
		foreach(Connection con in pathway)
		{
			Debug.DrawLine(con.getFromWaypoint().transform.position, con.getToWaypoint().transform.position, Color.green) ;
		}

		//Still on the way
		return false;
	}
}
