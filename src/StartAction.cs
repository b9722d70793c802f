/*
 * An entry state that does nothing on enter or exit. Its first execute sends Begin, so the machine
 * moves on after one tick, to Idle in HunterController.
 */
using UnityEngine;

public class StartAction : Action
{
    public StartAction(GameObject gameObject, string message)
        : base(gameObject)
    {
        this.message = message;
    }

    public override void prepare(CurrentWorldState curWorld, FSMachine fsm)
    {
        // do nothing!
    }

    public override void finalise(CurrentWorldState curWorld, FSMachine fsm)
    {
        // do nothing!
    }

    public override void execute(CurrentWorldState curWorld, FSMachine fsm)
    {
        fsm.sendEvent("Begin");
    }

    private string message;
}
