using UnityEngine;

//Base class for animal actions relevant to the neural network tick
public abstract class NNAction
{
	//Reference frame handling the action
	protected GameObject gameObject ;
	//Completion flag
	protected bool prepared ;

	//Setup
	public abstract void prepare() ;
	//Execution
	public abstract void execute() ;
	//Cleanup
	public abstract void finalise() ;


	//Constructor
	public NNAction(GameObject gameObject)
	{
		// Each action holds the object it steers; subclasses use its rigidbody and transform.
		this.gameObject = gameObject ;
	}
}
