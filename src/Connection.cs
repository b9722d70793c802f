/*
 * A directed link between two waypoints, with a cost fixed when the link is built.
 */
using UnityEngine;

public class Connection
{
    //Lower == better
    private float cost;
    
    //This waypoint connection is from here
    private Waypoint fromWaypoint;
	//To here!
    private Waypoint toWaypoint;
    
    public Connection(Waypoint fromWP, Waypoint toWP)
    {
        fromWaypoint = fromWP;
        toWaypoint = toWP;
        
        // Cost is distance plus rise: (0,0,0) to (3,4,0) costs 5+4=9 and the way back costs 5-4=1.
        // Distance is never less than the rise, so cost is never negative.
        cost = Vector3.Distance(fromWaypoint.transform.position, toWaypoint.transform.position) + (toWaypoint.transform.position.y - fromWaypoint.transform.position.y);
    }
    
    public Waypoint getFromWaypoint()
    {
        return fromWaypoint;
    }
    
    public Waypoint getToWaypoint()
    {
        return toWaypoint;
    }
    
    public float getCost()
    {
        return cost;
    }
}
