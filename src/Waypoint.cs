/*
 * Registers the waypoint with WorldInfo on start and keeps the returned id. It then links the
 * waypoint to other waypoint-tagged colliders found within 1.5 times its trigger radius. When a
 * terrain is active, a link is added only if the straight line between the two waypoints does not
 * hit the terrain. Animals entering or leaving the trigger are given the id so they can track
 * nearby waypoints.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour {

	private int id;
	private float triggerRadius = 5;

	// Use this for initialization
	void Start () {
		gameObject.GetComponent<SphereCollider>().radius = triggerRadius;		

		// add this waypoint to the world
		id = WorldInfo.addWaypoint(this);

		// With a trigger radius of 5, the search sphere has radius 5 * 1.5 = 7.5 around this
		// waypoint.
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, triggerRadius * 1.5f);

		foreach (Collider c in hitColliders) {
			if (c.tag == "waypoint" && c != collider) {
			
				if (Terrain.activeTerrain == null) {
					WorldInfo.addConnections(this, c.GetComponent<Waypoint>());
				}
				else {
					Ray r = new Ray(transform.position, (c.transform.position - transform.position));
					RaycastHit rh;
					// The ray is limited to the distance between the two waypoints, so terrain
					// beyond the neighbour does not block the link.
					if (!Terrain.activeTerrain.collider.Raycast(r, out rh, Vector3.Distance(c.transform.position, transform.position))) {
						WorldInfo.addConnections(this, c.GetComponent<Waypoint>());						
					}
				}
			}
		}
		transform.parent = GameObject.FindWithTag("nodeGroup").transform;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "animal") {
			AnimalController controller = other.GetComponent<AnimalController>();
			controller.addCloseWaypoint(id, gameObject);	
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (other.tag == "animal") {
			AnimalController controller = other.GetComponent<AnimalController>();
			controller.removeCloseWaypoint(id);	
		}
	}
	
	public int getID()
	{
		return id;
	}
}
