/*
 * A resting state that halts the body on entry and waits a random time before sending doWander.
 * While waiting, each tick scans the nearby colliders and leaves early when one calls for a
 * reaction, with rules chosen by the object's own tag. The first matching collider in the scan
 * decides.
 */
using UnityEngine;

public class IdleAction : Action
{
    private bool debugging = false;
    public IdleAction(GameObject gameObject, float maxTime) : base(gameObject)
    {
        this.maxTime = maxTime;
    }


    public override void prepare(CurrentWorldState curWorld, FSMachine fsm)
    {
        if (debugging)
        {
            Debug.Log(gameObject.name + ": Idle prepare");
        }
        startTime = Time.fixedTime;

        // Random.Range with floats can return anything from 0 up to maxTime, so an idle spell may
        // end on the first tick.
        idleTime = UnityEngine.Random.Range(0.0f, maxTime);
        gameObject.rigidbody.velocity = Vector3.zero;
        gameObject.rigidbody.angularVelocity = Vector3.zero;
    }

    public override void finalise(CurrentWorldState curWorld, FSMachine fsm)
    {
        
    }

    public override void execute(CurrentWorldState curWorld, FSMachine fsm)
    {
        Collider[] closeObjects = curWorld.getNearbyColliders();
        foreach (Collider col in closeObjects)
        {
            float distance = Vector3.Distance(gameObject.collider.bounds.center, col.bounds.center);
            // A hunter flees a Player within 2 units and chases any animal in the scan, regardless
            // of distance. An animal flees a hunter within 5 and follows a Player closer than 5.
            if (gameObject.tag == "hunter")
            {
                if (col.gameObject.tag == "Player" && distance <= 2.0f)
                {
                    curWorld.target = col;
                    fsm.sendEvent("doFlee");
                    return;
                }
                else if (col.gameObject.tag == "animal")
                {
                    fsm.sendEvent("doChase");
                    return;
                }
            }
            else if(gameObject.tag == "animal")
            {
                if (col.gameObject.tag == "hunter" && distance <= 5.0f)
                {
                    fsm.sendEvent("doFlee");
                    return;
                }
                else  if (col.gameObject.tag == "Player" && distance < 5.0f)
                {
                    if(debugging) Debug.Log("dofollow");
                    fsm.sendEvent("doFollow");
                    return;
                }
            }
            


        }
        if (Time.fixedTime - startTime >= idleTime)
        {
            fsm.sendEvent("doWander");
        }
        return;
    }

    private float maxTime;

    private float startTime;
    private float idleTime;
}
