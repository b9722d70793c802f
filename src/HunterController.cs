/*
 * Gives a hunter its behaviour by building a finite-state machine in Start and ticking it from the
 * physics loop. Each FixedUpdate collects every collider within radius of the object into one
 * CurrentWorldState, which the actions read and which IdleAction and WanderAction fill with a
 * target before fleeing. Update then draws a debug line to that target, red for an animal and
 * green otherwise.
 */
using UnityEngine;

public class HunterController : MonoBehaviour
{
    private FSMachine fsm;
    private Collider[] nearbyObjects;

    private CurrentWorldState curWorld;

    private float wanderSpeed;
    private float maxSpeed;
    private float wanderAcc;
    private float maxAcc;
    private float radius;
    private float maxIdleTime;
    private float maxWanderTime;

    // Use this for initialization
    void Start()
    {
        this.wanderSpeed = 2.0f;
        this.maxSpeed = 4.0f;
        this.wanderAcc = 2.0f;
        this.maxAcc = 6.0f;
        this.radius = 10.0f;
        // Each hunter draws its own idle ceiling between 5 and 7 seconds, which IdleAction then
        // samples below.
        this.maxIdleTime = UnityEngine.Random.Range(5.0f,7.0f);
        this.maxWanderTime = 5.0f;
        this.curWorld = new CurrentWorldState();

        fsm = new FSMachine();

        // Add states
        fsm.addState("start", new StartAction(this.gameObject, "start state"));
        // Setting the initial state here works because findState only needs "start" to be added
        // already; the remaining states are added afterward and reached through transitions.
        fsm.setInitialState("start");
        fsm.addState("Idle", new IdleAction(this.gameObject, this.maxIdleTime));
        fsm.addState("Wander", new WanderAction(this.gameObject, this.wanderAcc, this.wanderSpeed, this.maxWanderTime));
        fsm.addState("Chase", new ChaseAction(this.gameObject, this.maxSpeed, this.maxAcc));
        fsm.addState("Flee", new FleeAction(this.gameObject, this.maxSpeed, this.maxAcc));
        // Connect states
        fsm.addTransition("start", "Idle", "Begin");
        // Flee is reachable from Idle, Wander and Chase, and every state returns through doIdle.
        // An event with no entry for the current state, such as doFollow, changes nothing.
        fsm.addTransition("Idle", "Wander", "doWander");
        fsm.addTransition("Wander", "Idle", "doIdle");
        fsm.addTransition("Idle", "Chase", "doChase");
        fsm.addTransition("Wander", "Chase", "doChase");
        fsm.addTransition("Chase", "Idle", "doIdle");
        fsm.addTransition("Idle", "Flee", "doFlee");
        fsm.addTransition("Wander", "Flee", "doFlee");
        fsm.addTransition("Chase", "Flee", "doFlee");
        fsm.addTransition("Flee", "Idle", "doIdle");

    }

    void FixedUpdate()
    {
        nearbyObjects = Physics.OverlapSphere(transform.localPosition, radius);
        curWorld.setCurrentWorldState(nearbyObjects);
        fsm.processTick(curWorld);
    }

    private string getState()
    {
        return fsm.getCurrentStateName();
    }

    void Update()
    {
        if (curWorld.target != null)
        {
            if (curWorld.target.tag == "animal")
            {
                Debug.DrawLine(transform.position, curWorld.target.transform.position, Color.red);
            }
            else
            {
                Debug.DrawLine(transform.position, curWorld.target.transform.position, Color.green);
            }
        }
    }
}
