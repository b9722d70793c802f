using UnityEngine;

/// <summary>
/// Base for state actions driven by an FSMachine; the machine calls prepare, execute each physics
/// step, and finalise.
/// </summary>
public abstract class Action 
{
	protected GameObject gameObject;
	
	public Action(GameObject gameObject)
	{
		this.gameObject = gameObject;
	}
	
	// here just incase any special actions are need before the action is executed!
	public abstract void prepare(CurrentWorldState curWorld, FSMachine fsm);
	
	// the action to be executed every physics update
	public abstract void execute(CurrentWorldState curWorld, FSMachine fsm);
	
	// here just incase any clean up is required before the state is switched!
	public abstract void finalise(CurrentWorldState curWorld, FSMachine fsm);
	
}
