/*
 * Tracks a food amount. When growing, the amount starts at a random 100 to 199 and gains 1 to 9
 * every 2.5 seconds, capped at 1000. Each frame, Update scales the projector angle, the light's
 * spot angle and the child trigger's radius to the amount. On start, the object is moved to 10
 * units above the point where a forward ray hits, if it hits within 100 units.
 */
using UnityEngine;

public class foodPointCScript : MonoBehaviour {
	float amount = 100;
	float amountMax = 1000;
	
	public bool growing;
	// Use this for initialization
	void Start () {
		if (growing) {
			amount = Random.Range(100,200);
			InvokeRepeating("growFood", 0f, 2.5f);
		}
		Transform[] children = gameObject.GetComponentsInChildren<Transform>();
		// If no child is named triggerArea, this falls back to the first transform found.
		Transform otherCollider = children[0];
		
		foreach (Transform child in children){
			if (child.name == "triggerArea"){
				otherCollider = child;
			}
		}
		// The trigger child is shifted 10 units during the raycast and shifted back once it ends.
		otherCollider.localPosition += new Vector3(10,0,0);
		RaycastHit hit = new RaycastHit();
		Ray ray = new Ray(transform.position, transform.forward);

		if (Physics.Raycast (ray, out hit, 100)){
			transform.position = hit.point + new Vector3(0,10,0);
		}
		otherCollider.localPosition -= new Vector3(10,0,0);
	}
	
	// Update is called once per frame
	void Update () {
		if (growing){
			// An amount of 500 gives 0.5 * 75 = 37.5 degrees and a trigger radius of about 2.68.
			float displaySize = amount / amountMax;
			displaySize *= 75 ;
			Projector foodProj = gameObject.GetComponent<Projector>();
			foodProj.fieldOfView = displaySize;
			Light foodLight = gameObject.GetComponent<Light>();
			foodLight.spotAngle = displaySize;
			SphereCollider trigger = gameObject.GetComponentInChildren<SphereCollider>();
			trigger.radius = displaySize/14;
		}
	}

	void growFood() {
		amount += Random.Range(1,10);
		if (amount > amountMax) {
			amount = amountMax;
		}
	}
	float consume(float eaten){ 
		// A non-growing point returns the full request and never runs out. A growing point returns
		// at most what is left.
		if (!growing ) {return eaten;}
		if (amount < eaten) {
			float remaining = amount;
			amount = 0;
			return remaining;
		}
		amount -= eaten;
		return eaten;
	}
}
