using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Snapshot of the colliders around an agent for the current tick, plus an optional target shared
/// between actions.
/// </summary>
public class CurrentWorldState
{
    private Collider[] nearbyColliders;
    public Collider target;

    public CurrentWorldState()
    {
        nearbyColliders = null;
    }

    public CurrentWorldState(Collider[] nearby)
    {
        nearbyColliders = nearby;
    }

    public void setCurrentWorldState(Collider[] nearby)
    {
        nearbyColliders = nearby;
    }

    public Collider[] getNearbyColliders()
    {
        return nearbyColliders;
    }

    /// <summary>
    /// Keeps only animals and the player within FlockAction.radius. Unlike FlockAction's own trim,
    /// the agent's own collider is not removed. Throws if the state was never set, because the
    /// colliders are then null.
    /// </summary>
    public Collider[] getTrimNearbyColliders(GameObject self)
    {
        float radius = FlockAction.radius;
        List<Collider> newColliders = new List<Collider>(nearbyColliders);
        for (int i = newColliders.Count - 1; i >= 0; --i)
        {
            Collider col = newColliders[i];

            float distance = Vector3.Distance(col.bounds.center, self.collider.bounds.center);
            // Check if within radius
            if (distance > radius)
            {
                newColliders.RemoveAt(i);
            }
            // Remove non-enemies
            else if (col.gameObject.tag != "animal" && col.gameObject.tag != "Player")
            {
                newColliders.RemoveAt(i);
            }

        }
        return newColliders.ToArray();
    }

}

/*
 * Represent the world state, (what objects are nearby)
 * and allow each entity to calculate its own values based on this
*/
