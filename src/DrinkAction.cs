/*
 * Sends its object to the nearest water source, reusing EatAction's fields and its execute, which
 * drives the GotoAction built here. Only the choice of destination differs from EatAction.prepare;
 * the start waypoint is picked the same way.
 */
using UnityEngine;
using System.Collections;

public class DrinkAction : EatAction
{

    public DrinkAction(GameObject gameObject, float maxSpeed, float maxAcc)
        : base(gameObject, maxSpeed, maxAcc)
    {
        
    }

    public override void prepare()
    {
        // -1 marks that no source has been measured yet, so the first source is always taken and
        // later ones replace it only when strictly closer.
        float min_dist = -1.0f;

        foreach (Waypoint point in WorldInfo.getWaterSources())
        {
            float dist = Vector3.Distance(gameObject.transform.position, point.transform.position);
            if (min_dist == -1 || dist < min_dist)
            {
                min_dist = dist;
                destination = point;
            }
        }

        // Now choose closest connected node to destination
        float bestAngle = 360.0f;
        foreach (DictionaryEntry node in gameObject.GetComponent<AnimalController>().getCloseWaypoints())
        {
            float angle = Vector3.Angle(((GameObject)node.Value).transform.position - gameObject.transform.position,
                destination.transform.position - gameObject.transform.position);

            if (angle < bestAngle)
            {
                // Check for terrain collision
                if (Terrain.activeTerrain != null)
                {
                    // The ray runs from the object toward the waypoint and is limited to their
                    // distance, so only terrain lying between them rules the waypoint out.
                    Ray ray = new Ray(gameObject.transform.position, ((GameObject)node.Value).transform.position - gameObject.transform.position);
                    RaycastHit hit;
                    if (Terrain.activeTerrain.collider.Raycast(ray, out hit, Vector3.Distance(((GameObject)node.Value).transform.position,
                        gameObject.transform.position)))
                    {
                        continue;
                    }
                }

                bestAngle = angle;
                startPoint = ((GameObject)node.Value).GetComponent<Waypoint>();
            }

        }

        gotoDestination = new GotoAction(this.gameObject, this.maxSpeed, this.maxAcc, this.startPoint, this.destination);
        gotoDestination.prepare();
        
    }
}
