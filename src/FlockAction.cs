/*
 * Flocking behaviour for an FSM state: the object is pulled toward the Player while steering with
 * nearby animals by cohesion, alignment and separation, plus random noise. Every 0.3 to 0.7
 * seconds execute re-reads the nearby colliders, trims them to animals within radius while
 * remembering the Player, averages neighbour positions, velocities and offsets, and applies their
 * weighted sum as an acceleration. It sends doIdle when the Player is beyond followRadius, or when
 * the random or no-Player check says to leave.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlockAction : Action {
    /// <summary>
    /// Separation weighs 15 against 2 to 5 for the other terms, so crowding inside
    /// separationGroupRadius dominates steering.
    /// </summary>
    private float cohesionWeight = 3.0f;
    private float separationWeight = 15.0f;
    private float alignWeight = 2.0f;
    private float myTargetWeight = 5.0f;

    private float separationGroupRadius = 2.5f;
    private float cohesionGroupRadius = 10.0f;
    private float alignGroupRadius = 10.0f;

    public FlockAction(GameObject gameObject, float radius)
        : base(gameObject)
    {
        this.speed = 1f;
    }

    private bool debugging = false;

    private Vector3 target;

    private float speed;

    private Vector3 flockCenter;
    private Vector3 flockVelocity;
    private Vector3 flockSeparation;

    private float refreshTimer;

    /// <summary>
    /// Static and shared by every flock, so CurrentWorldState.getTrimNearbyColliders trims with the
    /// same distance.
    /// </summary>
    public static float radius = 10.0f;

    private Collider[] closeBoids;
    private Collider playerObject;
    private float followRadius = 10.0f;

    private float timerDelayMin = 0.3f;
    private float timerDelayMax = 0.7f;



    public override void prepare(CurrentWorldState curWorld, FSMachine fsm)
    {
        closeBoids = curWorld.getNearbyColliders();
        trimNearbyColliders(radius);
    }
    public override void finalise(CurrentWorldState curWorld, FSMachine fsm)
    {
        if(debugging) Debug.Log(gameObject.name +  ": FOLLOW finalise - target " + target.x + ", " + target.z  + " and i'm at "
            + gameObject.transform.position.x + ", " + gameObject.transform.position.z);

        gameObject.rigidbody.velocity = new Vector3(0f,0f,0f);
    }

    private bool hasArrived()
    {
        if (Vector3.Distance(gameObject.transform.position, target) < 1.0f)
        {
            return true;
        }
        return false;
    }

    public override void execute(CurrentWorldState curWorld, FSMachine fsm)
    {
        if (!checkTimer())
        {
            return;
        }
        playerObject = null;
        closeBoids = curWorld.getNearbyColliders();
        trimNearbyColliders(radius);
        if (debugging)
        {
            Debug.Log("EXEC boids trimmed.\tremaining: " +closeBoids.Length);
        }
        // The distance to the object tagged Player, found by tag rather than from the scan,
        // decides whether to stay: beyond followRadius the flock is left at once.
        if ((GameObject.FindWithTag("Player").transform.position - gameObject.transform.position).magnitude > followRadius)
        {
            if(debugging) Debug.Log(gameObject.name + " left flock!");
            fsm.sendEvent("doIdle");
            return;
        }
        updateFlockValues();
        Vector3 steeringVector = steer();
        // The steering sum is scaled by 5 and applied as acceleration, then the velocity is
        // clamped so it never exceeds speed.
        steeringVector *= 5.0f;
        gameObject.rigidbody.AddForce(steeringVector, ForceMode.Acceleration);
        gameObject.rigidbody.velocity = Vector3.ClampMagnitude(gameObject.rigidbody.velocity, speed);



        if (randomLeaveFlock())
        {
            leaveFlock(fsm);
        }
    }

    private bool checkTimer()
    {
        float delta = Time.time - refreshTimer;
        // A fresh delay between timerDelayMin and timerDelayMax is drawn on each call, so steering
        // updates land at irregular intervals rather than every physics tick.
        float chosenTime = UnityEngine.Random.Range(timerDelayMin, timerDelayMax);
        if (delta > chosenTime)
        {
            refreshTimer = Time.time;
            return true;
        }
        return false;
    }

    private void updateFlockValues()
    {
        int count = 0;
        int closeCount = 0;
        int separationCount = 0;

        flockCenter = new Vector3(0, 0, 0);
        flockVelocity = new Vector3(0, 0, 0);
        flockSeparation = new Vector3(0, 0, 0);
        foreach (Collider boid in closeBoids)
        {
            float distance = Vector3.Distance(this.gameObject.collider.bounds.center, boid.bounds.center);
            if (debugging) Debug.Log(distance + " dist " + cohesionGroupRadius + " corad");
            // distance > 0 skips colliders centred exactly on this one. Each neighbour may count
            // toward all three groups, depending on its distance.
            if (distance > 0 && distance < cohesionGroupRadius)
            {
                flockCenter += boid.transform.position;
                count++;
                if (debugging)
                {
                    Debug.Log(count + " NAME " + boid.gameObject.name + " center" + flockCenter);
                }
            }
            if (distance > 0 && distance < alignGroupRadius)
            {
                flockVelocity += boid.gameObject.rigidbody.velocity;
                closeCount++;
            }
            if (distance > 0 && distance < separationGroupRadius)
            {
                // Each offset points from the neighbour to this object, so their average pushes
                // away from crowding.
                Vector3 diff = (this.gameObject.collider.bounds.center - boid.bounds.center);
                flockSeparation += diff;
                separationCount++;
            }


        }

        // get average for final coord / distance; with no members there is no centre to steer to
        flockCenter = (-1f) * (gameObject.transform.position - ((count > 0) ? flockCenter / count : gameObject.transform.position));
        flockVelocity = (closeCount > 0) ? flockVelocity / closeCount : flockVelocity;
        flockSeparation = (separationCount > 0) ? flockSeparation / separationCount : flockSeparation;

        if (debugging)
        {
            Debug.DrawLine(gameObject.transform.position, gameObject.transform.position + flockCenter, Color.red);
        }


    }

    private Vector3 steer()
    {

        Vector3 cohesionVector = flockCenter;
        if (debugging)
        {
            Debug.Log("flockcenter: " + flockCenter + " localpos " + gameObject.transform.position);
        }

        Vector3 alignVector = flockVelocity - gameObject.rigidbody.velocity;

        Vector3 separationVector = flockSeparation;

        Vector3 noiseVector = new Vector3((UnityEngine.Random.value * 2) - 1, (UnityEngine.Random.value * 2) - 1, (UnityEngine.Random.value * 2) - 1);

        Vector3 targetVector;
        if (playerObject != null)
        {
            targetVector = (playerObject.bounds.center - gameObject.transform.position);
        }
        else
        {
            targetVector = Vector3.zero;
        }
        Vector3 steerVector = (cohesionWeight * cohesionVector) + (alignWeight * alignVector) + (separationWeight * separationVector) + (myTargetWeight*targetVector) + noiseVector;
        return steerVector;

    }


    private void trimNearbyColliders(float radius)
    {
        List<Collider> newColliders = new List<Collider>(closeBoids);
        for(int i = newColliders.Count-1; i >= 0; --i)
        {
            Collider col = newColliders[i];

            // Remove self
            float distance = Vector3.Distance(gameObject.transform.position, col.bounds.center);
            // Checks run in order: own collider removed, anything beyond radius removed, a Player
            // within followRadius kept and remembered, then every remaining non-animal removed.
            // The Player's collider therefore stays in closeBoids and counts toward the flock
            // averages.
            if(col == gameObject.collider)
            {
                newColliders.RemoveAt(i);
            }
            // Check if within radius
            else if(distance > radius)
            {
                newColliders.RemoveAt(i);
            }
            // Check if it's the player
            else if(col.gameObject.tag == "Player" && distance < followRadius)
            {
                if (debugging) Debug.Log(col.gameObject.name + " found uyo");
                // Only a Player closer than followRadius is remembered; with both radii at 10, one
                // exactly 10 away falls through and is removed as a non-animal.
                playerObject = col;
            }
            // Remove non-enemies
            else if(col.gameObject.tag != "animal")
            {
                newColliders.RemoveAt(i);
            }

        }
        closeBoids = newColliders.ToArray();
    }

    private bool randomLeaveFlock()
    {
        float distanceFromPlayer;
        float probabilityOfLeaving = 2.0f;
        // Without a Player in this tick's scan, the object always leaves.
        if (playerObject == null)
        {
            return true;
        }
        distanceFromPlayer = Vector3.Distance(gameObject.collider.bounds.center, playerObject.collider.bounds.center);
        // Random.Range(0,100) returns an integer from 0 to 99, so with probabilityOfLeaving at 2,
        // a Player more than 5 away gives a 2 in 100 chance of leaving per timed update.
        if (distanceFromPlayer > (followRadius * 0.5f) && UnityEngine.Random.Range(0, 100) < probabilityOfLeaving)
        {
            if (debugging) Debug.Log("BREAKOUT!");
            return true;
        }
        
        return false;
    }
    private void leaveFlock(FSMachine fsm)
    {
        if(debugging) Debug.Log(gameObject.name + " left flock!");
        fsm.sendEvent("doIdle");
    }
}
