using UnityEngine;
using System.Collections.Generic;

public class WorldInfo {
    public const float MAX_WORLD_SIZE = 1000;

    private static WorldInfo info;
    private static int waypointID;
    private static List<Connection> connections;
    private static List<Waypoint> waypoints;
    private static List<Waypoint> foodSources;
    private static List<Waypoint> waterSources;

    /**
     * Private constructor to avoid multiple instances
     */
    private WorldInfo()
    {
        waypointID = 0;
        connections = new List<Connection>();
        waypoints = new List<Waypoint>();
        foodSources = new List<Waypoint>();
        waterSources = new List<Waypoint>();
    }

    /**
     * Return an instance of the WorldInfo, if not exist, create a new one
     */
    public static WorldInfo getInstance()
    {
        // Every static method calls this first, since the lists only exist once the constructor
        // has run; without it they would be null.
        if (info == null)
        {
            info = new WorldInfo();
        }

        return info;
    }

    /**
     * Add a waypoint to the system, return its unique id
     */
    public static int addWaypoint(Waypoint wp)
    {
        getInstance();
        waypoints.Add(wp);
        // The id is the waypoint's index in the list, so getWaypoint(id) finds it; the first
        // waypoint gets 0, the next 1. Ids stay valid only while waypoints are never removed.
        return waypointID++;
    }

    /**
     * Get a waypoint identified with the argument id
     */
    public static Waypoint getWaypoint(int id)
    {
        getInstance();
        // Throws ArgumentOutOfRangeException for an id below 0 or not yet handed out.
        return waypoints[id];
    }

    /**
     * Get all waypoints
     */
    public static Waypoint[] getWaypoints()
    {
        getInstance();
        return waypoints.ToArray();
    }

    /**
     * Store a food source waypoint to be accessed later
     */
    public static void addFoodSource(Waypoint wp)
    {
        getInstance();
        foodSources.Add(wp);
    }

    /**
     * Get all food sources
     */
    public static Waypoint[] getFoodSources()
    {
        getInstance();
        return foodSources.ToArray();
    }

    /**
     * Store a water source waypoint to be accessed later
     */
    public static void addWaterSource(Waypoint wp)
    {
        getInstance();
        waterSources.Add(wp);
    }

    /**
     * Get all water sources
     */
    public static Waypoint[] getWaterSources()
    {
        getInstance();
        return waterSources.ToArray();
    }

    /**
     * Store a connection between two given waypoints
     */
    public static void addConnections(Waypoint fromWP, Waypoint toWP)
    {
        getInstance();
        // Each link is stored once per direction, so getConnections finds it from either end and
        // getNetwork lists every link twice.
        connections.Add(new Connection(fromWP, toWP));
        connections.Add(new Connection(toWP, fromWP));
    }

    /**
     * Get all connections in the system
     */
    public static List<Connection> getNetwork()
    {
        getInstance();
        // The live list is returned, not a copy, so changes by the caller alter the shared
        // network.
        return connections;
    }

    /**
     * Get all connections from a given waypoint
     */
    public static List<Connection> getConnections(int id)
    {
        getInstance();
        List<Connection> result = new List<Connection>();
        foreach (Connection c in connections.ToArray())
        {
            if (c.getFromWaypoint().getID() == id)
            {
                result.Add(c);
            }
        }
        return result;
    }

    /**
     * Get the next available id in the system
     */
    public static int getID()
    {
        // This equals the number of waypoints added so far.
        getInstance();
        return waypointID;
    }
}
