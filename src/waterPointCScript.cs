/*
 * Tracks a water amount. When growing, it starts at a random 100 to 199 and gains 1 to 9 every 2.5
 * seconds, capped at 1000. The local z of a child named water is set from the fill fraction.
 */
using UnityEngine;

public class waterPointCScript : MonoBehaviour {
	public bool growing;
	float amount = 100;
	float amountMax = 1000;
	Transform water;

	// Use this for initialization
	void Start () {
		if (growing) {
			amount = Random.Range(100,200);
			InvokeRepeating("growWater", 0f, 2.5f);
		
			Transform[] children = gameObject.GetComponentsInChildren<Transform>();
			water = children[0];
			
			foreach (Transform child in children){
				if (child.name == "water"){
					water = child;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (growing) {
			float height = amount / amountMax;
			height *= 0.5f;
			// A full pool of 1000 gives z = 10 - 0.5 = 9.5, and an empty one gives 10.
			water.localPosition = new Vector3(water.localPosition.x, water.localPosition.y, 10f - height);
		}
	}
		void growWater() {
			amount += Random.Range(1,10);
			if (amount > amountMax) {
				amount = amountMax;
			}
		}
		float consume(float drunk){
			// A non-growing source supplies any amount. A growing one returns at most what remains
			// and then drops to zero.
			if (!growing ) return drunk;
			if (amount < drunk) {
				float remaining = amount;
				amount = 0;		
				return remaining;
			}
			amount -= drunk;
			return drunk;
		}
}
