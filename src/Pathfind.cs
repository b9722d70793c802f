using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Finds a route with A*. The lists and endpoints are static and shared, so only one search may run
/// at a time.
/// </summary>
public class Pathfind {

	static WaypointRecord startRecord;
	static List<WaypointRecord> open = new List<WaypointRecord>();
	static List<WaypointRecord> closed = new List<WaypointRecord>();
	
	static Waypoint start;
	static Waypoint end;
	
	static bool debug = false;
	
	/// <summary>
	/// Returns the connections in order from fromWP to toWP. Returns null if toWP cannot be
	/// reached. Returns an empty array when both have the same ID.
	/// </summary>
	public static Connection[] AStar(Waypoint fromWP, Waypoint toWP)
	{
		start = fromWP;
		end = toWP;
		// create a start record and put it on the open list
		startRecord = new WaypointRecord();
		startRecord.waypoint = start;
		startRecord.connection = null;
		startRecord.costSoFar = 0;
		startRecord.estimatedTotalCost = estimate(start);
		
		// Fresh lists on every call, so nothing from an earlier search is reused.
		open = new List<WaypointRecord>();
		open.Add(startRecord);
		closed = new List<WaypointRecord>();
		
		WaypointRecord current = null;
		
		if (debug)
			Debug.Log("Init A Star, from " + fromWP.getID() + " to " + toWP.getID() + "\n");
		
		while (open.Count > 0) {
		
			// while still have node in open list
			// find smallest element in the open list (using the eastimatedTotalCost)
			current = smallestElement();
			if (debug)
				Debug.Log("Smallest element in open list: " + current.waypoint.getID() + "\n");
				
			// if it is the goal node, terminate
			if (current.waypoint.getID() == end.getID()) {
				break;
			}
			
			// otherwise get its outgoing connections
			List<Connection> connections = WorldInfo.getConnections(current.waypoint.getID());
			if (debug)
				Debug.Log(connections.Count + " connections from the waypoint\n");

			foreach (Connection connection in connections) {
				// calculate cost to reach the node
				Waypoint endWP = connection.getToWaypoint();
				float endNodeCost = current.costSoFar + connection.getCost();
								
				WaypointRecord endNodeRecord  = null;			
				if (debug)
					Debug.Log("Try waypoint: " + endWP.getID() + "\n");
				
				endNodeRecord = closedListContains(endWP);
				float endNodeHeuristic = 0;
				// if it is already in the closed list and the cost is less than the cost of the node we have found in the closed list, 
				// discard the node
				if (endNodeRecord != null) {
					if (debug)
						Debug.Log("Waypoint: " + endNodeRecord.waypoint.getID() + " is in closed list\n");
		
					// A cheaper route to this waypoint is already known, so this connection is
					// skipped.
					if (endNodeRecord.costSoFar <= endNodeCost)
						continue;
					else {
						// otherwise remove it from the closed list
						closed.Remove(endNodeRecord);
						endNodeHeuristic = estimate(endWP);
					}
					
				}
				else if ((endNodeRecord = openListContains(endWP)) != null) {
					// is in the open list
					if (debug)
						Debug.Log("Waypoint: " + endNodeRecord.waypoint.getID() + " is in open list\n");

					// if endNodeRecord.costSoFar <= endNodeCost then continue else update the cost
					if (endNodeRecord.costSoFar <= endNodeCost)
						continue;
					else {
						endNodeHeuristic = estimate(endWP);			
					}
				}
				else { // not in closed or open list
					if (debug)
						Debug.Log("Waypoint: " + endWP.getID() + " is un-visited\n");
						
					endNodeRecord = new WaypointRecord();
					endNodeRecord.waypoint = endWP;

					// estimate heuristic value
					endNodeHeuristic = estimate(endWP);
				}
				
				// update the record values
				endNodeRecord.costSoFar = endNodeCost;
				endNodeRecord.connection = connection;
				endNodeRecord.estimatedTotalCost = endNodeCost + endNodeHeuristic;
				
				if (debug)
					Debug.Log("EndWPRecord: from " + connection.getFromWaypoint().getID() + " to " + connection.getToWaypoint().getID() + "\n");
				
				// if not in the open list, add it
				if (openListContains(endWP) == null) {
					open.Add(endNodeRecord);
				}
			}
	
			if (debug)
				Debug.Log("Open list size: " + open.Count + ", closed list size: " + closed.Count + "\n");
	
			// current is only moved to the closed list after all its connections are handled.
			// Backtracking below finds it there.
			open.RemoveAt(open.IndexOf(current));
			closed.Add(current);
	
			if (debug)
				Debug.Log("Open list size: " + open.Count + ", closed list size: " + closed.Count + "\n");
			
			if (debug)
				Debug.Log("Finish with " + current.waypoint.getID() + "\n");
		}
				
		// destination waypoint has not been reached
		if (current.waypoint.getID() != end.getID()) {
			return null;
		}
		
		// compile the list of connections to get there
		List<Connection> path = new List<Connection>();
		
		// loop and get the connections in reverse order from destination to start		
		while (current.waypoint.getID() != start.getID()) {
			path.Add(current.connection);
			Waypoint prevWaypoint = current.connection.getFromWaypoint();
			// A waypoint reopened by a cheaper route waits in the open list.
			current = closedListContains(prevWaypoint) ?? openListContains(prevWaypoint);
		}

		if (debug)
			Debug.Log("Path size: " + path.Count + "\n");
		path.Reverse();
		
		return path.ToArray();
	}

	
	// estimate = distance to final target
	static float estimate(Waypoint startWP)
	{
		return Vector3.Distance(startWP.transform.position, end.transform.position);
	}
	
	static WaypointRecord smallestElement()
	{
        float smallest = open[0].estimatedTotalCost;
		WaypointRecord smallestRecord = open[0];
		for (int i = 1; i < open.Count; i++) {
			WaypointRecord record = open[i];
			if (record.estimatedTotalCost < smallest) {
                smallest = record.estimatedTotalCost;
                smallestRecord = record;
            }
        }
        return smallestRecord;
    }
	
	// see if a position is in the closed list
	static WaypointRecord closedListContains(Waypoint wp)
	{
		foreach (WaypointRecord wpr in closed) {
			if (wp.getID() == wpr.waypoint.getID()) 
				return wpr;
		}
		return null;
	}
	
	// see if a position is in the open list
	static WaypointRecord openListContains(Waypoint wp)
	{
		foreach (WaypointRecord wpr in open) {
			if (wp.getID() == wpr.waypoint.getID()) 
				return wpr;
		}
		return null;
	}
}
