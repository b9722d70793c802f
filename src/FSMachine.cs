using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// String-keyed finite state machine. Each state owns one Action, which is prepared on entry,
/// executed every tick and finalised on exit.
/// </summary>
public class FSMachine 
{
	private class State{

		private string name;
		private Action action;
		
		// <event name , destination state>
		private Dictionary<string,State> transitions;

		public State(string name,Action action)
		{
			this.name=name;
			this.action=action;
			this.transitions = new Dictionary<string,State>();
		}
        

        public string getName()
        {
            return this.name;
        }

        public Action getAction()
        {
            return this.action;
        }

		public void addTransition(string onEvent,State destState)
		{
			// Indexer assignment means a second transition for the same event replaces the first.
			this.transitions[onEvent]=destState;
		}

		public State processEvent(string eventName)
		{
			State destState=null;
			transitions.TryGetValue(eventName,out destState);			
			return destState;
		}
	}
    

    /* 
     * Instance fields
     */
    private State currentState;
    private Dictionary<string, State> states;
    private bool firstTick;
    private CurrentWorldState currentWorld;
    

    /*
     * Constructor
     * Initialises all fields
     */
    public FSMachine()
    {
        currentState = null;
        states = new Dictionary<string, State>();
        firstTick = true;
        currentWorld = null;

    }


    /*
     * Checks whether a given state exists in the FSM
     * @return True if contained in the dictionary
     */
    public bool stateExists(string name)
    {
        return states.ContainsKey(name);
    }


    /*
     * Sets the initial state of the FSM
     * Called after adding all states to the FSM
     */
    public void setInitialState(string name)
    {
        // Yields null for an unknown name, and processTick then does nothing at all.
        currentState = findState(name);
    }

    /* 
     * Retrieves the name of the state the agent is currently in
     * This action will be executed next tick
     */ 
    public string getCurrentStateName() {

        if (currentState != null)
        {
            return currentState.getName();
        }

        return string.Empty;
    }

    /*
     * Adds a state to the dictionary of states within the FSM
     * Each state has a corresponding action that the agent will perform while it is its current state
     * <state name, action object>
     */
    public void addState(string name, Action action)
    {
        State newState = new State(name, action);
        // Dictionary.Add throws on a duplicate state name.
        states.Add(name, newState);
    }

    /*
     * Returns the corresponding state object, from a given name
     * Used to ensure that the states are properly connected
     */
    private State findState(string name)
    {
        State foundState;
        states.TryGetValue(name, out foundState);
        return foundState;
    }


    /*
     * Connects two specified states in the FSM
     * The transition is taken when the given event is sent while in the start state

     * @return True is successful operation
     */
    private bool addTransition(State startState, State destState, string onEvent)
    {
        // An unknown state name gives null here and the transition is silently skipped; the method
        // returns false.
        if (startState != null && destState != null && onEvent != string.Empty)
        {
            startState.addTransition(onEvent, destState);
            return true;
        }

        return false;

    }

    /*
     * Connects two specified states in the FSM, looked up by name
     * The transition is taken when the given event is sent while in the start state
     */
    public bool addTransition(string startState, string destState, string onEvent)
    {
        State start = findState(startState);
        State dest = findState(destState);
        return addTransition(start, dest, onEvent);
    }


    /*
     * Process an input event by sending it to the current state of the FSM
     * The appropriate transition will be selected
     */
    public void sendEvent(string eventName)
    {
        // Events nobody handles in the current state are ignored. Throws if no initial state has
        // been set.
        State destState = currentState.processEvent(eventName);
        if (destState != null)
        {
            // finalise runs before the switch and prepare after it, so prepare sees the new state.
            // sendEvent is called from inside execute, which means the old action's execute
            // continues after the new state has been prepared.
            currentState.getAction().finalise(currentWorld, this);
            currentState = destState;
            currentState.getAction().prepare(currentWorld, this);
        }
    }


    private void processFirstTick()
    {
        // The initial state is never entered through sendEvent, so its prepare has to be called
        // here once.
        currentState.getAction().prepare(currentWorld, this);
        firstTick = false;
    }

    /* 
     * Called every tick
     * first tick -> Prepare function
     * Every tick -> Execute function of the action
     */
    public void processTick(CurrentWorldState worldState)
    {
        currentWorld = worldState;
        if (currentState != null)
        {
            if (firstTick)
            {
                processFirstTick();
            }
            currentState.getAction().execute(worldState, this);
        }
    }

}
