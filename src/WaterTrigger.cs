/*
 * Sets isDrinking on an animal's AnimalController while the animal is inside this trigger volume,
 * and clears it again when the animal leaves.
 */
using UnityEngine;

public class WaterTrigger : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "animal") {
			AnimalController controller = other.GetComponent<AnimalController>();
			controller.isDrinking = true;
		}	
	}
	
	void OnTriggerExit(Collider other)
	{
		if (other.tag == "animal") {
			AnimalController controller = other.GetComponent<AnimalController>();
			controller.isDrinking = false;
		}		
	}
}
