using UnityEngine;

/// <summary>
/// Builds in code the scene that the engine would load: the objects that the scripts find by
/// name, tag or layer, and the prefabs and art that they load. The scripts do the rest.
/// </summary>
public static class Scene
{
	public const int ANIMAL_LAYER = 8;
	/// <summary>
	/// Stands for the ground's friction, which the stand-in engine has no gravity for.
	/// </summary>
	public const float BODY_DRAG = 1.0f;

	/// <summary>
	/// Empties the engine's scene and puts in what every scene needs: the node group, the light,
	/// the player, the prefabs and blank placeholders for the art.
	/// </summary>
	public static GameObject makeBase(Vector3 playerPosition)
	{
		Engine.Reset();
		new GameObject("nodeGroup").tag = "nodeGroup";
		GameObject light = new GameObject("light");
		light.tag = "light";
		light.transform.position = new Vector3(0, 20, 0);

		GameObject player = new GameObject("player");
		player.tag = "Player";
		player.transform.position = playerPosition;
		player.AddComponent<SphereCollider>();
		player.AddComponent<Rigidbody>();

		Resources.Add("Prefabs/waypoint", makeWaypoint(Vector3.zero).gameObject);
		Resources.Add("prefabs/animal", makeAnimal("animal", Vector3.zero).gameObject);
		Resources.Add("Emitters/fluff", new GameObject("fluff"));
		Resources.Add("Textures/fur1", new Texture2D(1, 1));
		return player;
	}

	public static Waypoint makeWaypoint(Vector3 position)
	{
		GameObject waypoint = new GameObject("waypoint");
		waypoint.tag = "waypoint";
		waypoint.transform.position = position;
		waypoint.AddComponent<SphereCollider>().isTrigger = true;
		return waypoint.AddComponent<Waypoint>();
	}

	public static AnimalController makeAnimal(string name, Vector3 position)
	{
		GameObject animal = new GameObject(name);
		animal.tag = "animal";
		animal.layer = ANIMAL_LAYER;
		animal.transform.position = position;
		animal.AddComponent<SphereCollider>();
		animal.AddComponent<Rigidbody>().drag = BODY_DRAG;
		animal.AddComponent<Renderer>();
		return animal.AddComponent<AnimalController>();
	}

	public static HunterController makeHunter(Vector3 position)
	{
		GameObject hunter = new GameObject("hunter");
		hunter.tag = "hunter";
		hunter.layer = ANIMAL_LAYER;
		hunter.transform.position = position;
		hunter.AddComponent<SphereCollider>();
		hunter.AddComponent<Rigidbody>().drag = BODY_DRAG;
		return hunter.AddComponent<HunterController>();
	}

	/// <summary>
	/// A growing food point pointing down, with its trigger in a child named "triggerArea".
	/// </summary>
	public static foodPointCScript makeFoodPoint(Vector3 position)
	{
		GameObject food = new GameObject("foodPoint");
		food.transform.position = position;
		food.transform.forward = new Vector3(0, -1, 0);
		food.AddComponent<Projector>();
		food.AddComponent<Light>();
		foodPointCScript script = food.AddComponent<foodPointCScript>();
		script.growing = true;

		GameObject trigger = new GameObject("triggerArea");
		trigger.transform.parent = food.transform;
		trigger.transform.localPosition = Vector3.zero;
		trigger.AddComponent<SphereCollider>().isTrigger = true;
		trigger.AddComponent<FoodTrigger>();
		return script;
	}

	/// <summary>
	/// A growing water point with its surface in a child named "water" and a trigger child.
	/// </summary>
	public static waterPointCScript makeWaterPoint(Vector3 position)
	{
		GameObject water = new GameObject("waterPoint");
		water.transform.position = position;
		waterPointCScript script = water.AddComponent<waterPointCScript>();
		script.growing = true;

		GameObject surface = new GameObject("water");
		surface.transform.parent = water.transform;
		surface.transform.localPosition = new Vector3(0, 0, 10);

		GameObject trigger = new GameObject("waterTrigger");
		trigger.transform.parent = water.transform;
		trigger.transform.localPosition = Vector3.zero;
		trigger.AddComponent<SphereCollider>().radius = 1.5f;
		trigger.GetComponent<SphereCollider>().isTrigger = true;
		trigger.AddComponent<WaterTrigger>();
		return script;
	}

	/// <summary>
	/// The example's scene: a row of waypoints between a food point and a water point, each more
	/// than a waypoint's reach from the row so that the animals starting there drop their own
	/// waypoints and make the sources known; animals, some hungry or thirsty; one hunter.
	/// </summary>
	public static void build()
	{
		makeBase(new Vector3(4, 0, -6));
		for( int x = 0 ; x <= 12 ; x += 6 )
		{
			makeWaypoint(new Vector3(x, 0, 0));
			makeWaypoint(new Vector3(x, 0, 6));
		}
		makeFoodPoint(new Vector3(18, 0, 0));
		makeWaterPoint(new Vector3(-6, 0, 0));

		makeAnimal("animal0", new Vector3(18, 0, 0));
		makeAnimal("animal1", new Vector3(-6, 0, 0));
		makeAnimal("animal2", new Vector3(3, 0, 3)).hungryAtStart = true;
		makeAnimal("animal3", new Vector3(9, 0, 3)).thirstyAtStart = true;
		makeAnimal("animal4", new Vector3(6, 0, -3));
		makeAnimal("animal5", new Vector3(2, 0, -5));
		makeAnimal("animal6", new Vector3(10, 0, 5));
		makeHunter(new Vector3(10, 0, 14));
	}
}
