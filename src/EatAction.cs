/*
 * Moves its object to the closest food source through the waypoint graph. prepare finds the food
 * waypoint nearest in straight-line distance, chooses which nearby waypoint to start from, then
 * builds and prepares a GotoAction between them. execute passes each tick to that GotoAction. The
 * fields are protected so DrinkAction can reuse them, and prepare must run before execute, which
 * reads gotoDestination.
 */
using UnityEngine;
using System.Collections;

public class EatAction : NNAction
{

    public EatAction(GameObject gameObject, float maxSpeed, float maxAcc)
        : base(gameObject)
    {
        this.maxSpeed = maxSpeed;
        this.maxAcc = maxAcc;
        this.startPoint = null;
        this.destination = null;
    }

    public override void prepare()
    {
        float min_dist = -1;

        foreach (Waypoint point in WorldInfo.getFoodSources())
        {
            float dist = Vector3.Distance(gameObject.transform.position, point.transform.position);
            if (min_dist == -1 || dist < min_dist)
            {
                min_dist = dist;
                destination = point;
            }
        }
        // Now choose closest connected node to destination
        // It will be the one nearest to the target, but still closest to me
        float bestAngle = 360.0f;
        foreach(DictionaryEntry node in gameObject.GetComponent<AnimalController>().getCloseWaypoints())
        {
            // The score is the angle between the direction to a waypoint and the direction to the
            // destination: with the food due north, a waypoint 10 degrees off beats one 30 degrees
            // off. Starting bestAngle at 360, above any possible angle, lets the first unblocked
            // waypoint win.
            float angle = Vector3.Angle(((GameObject)node.Value).transform.position - gameObject.transform.position,
                destination.transform.position - gameObject.transform.position);

            if (angle < bestAngle)
            {
                // Check for terrain collision
                if (Terrain.activeTerrain != null)
                {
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

    public override void finalise()
    {
        // DO NOTHING
    }

    public override void execute()
    {
        // Whenever checkExecute returns true, the body's linear and angular velocity are zeroed,
        // holding it still.
        if (gotoDestination.checkExecute())
        {
                gameObject.rigidbody.velocity = Vector3.zero;
                gameObject.rigidbody.angularVelocity = Vector3.zero;               
        }
    }

    protected float maxSpeed;
    protected float maxAcc;

    protected Waypoint startPoint;
    protected Waypoint destination;

    protected GotoAction gotoDestination;
}
