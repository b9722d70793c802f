/// <summary>
/// A* bookkeeping for one waypoint: its arrival connection, the cost so far, and the estimated
/// total cost.
/// </summary>
public class WaypointRecord
{
	public Waypoint waypoint;
	public Connection connection;
	public float costSoFar;
	public float estimatedTotalCost;

}
