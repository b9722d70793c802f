using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and WorldInfo are static: the scene tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds each test's scene with the example's Scene, after emptying the registry of waypoints
/// that the previous scene left behind.
/// </summary>
public static class TestWorld
{
	public static readonly Vector3 FAR = new Vector3(500, 0, 500);

	public static GameObject reset(Vector3 playerPosition)
	{
		typeof(WorldInfo).GetField("info", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return Scene.makeBase(playerPosition);
	}

	/// <summary>
	/// Makes an animal, lets the engine start it, then gives it the age, sex and lust asked for.
	/// </summary>
	public static Animal startAnimal(AnimalController animal, float age, int gender, float lust)
	{
		Engine.Step();
		Animal desc = animal.getAnimalDesc();
		desc.age = age;
		desc.gender = gender;
		desc.lust = lust;
		return desc;
	}

	/// <summary>
	/// A started, grown male animal alone at the origin, with the player where asked.
	/// </summary>
	public static AnimalController lone(Vector3 playerPosition)
	{
		reset(playerPosition);
		AnimalController animal = Scene.makeAnimal("a", Vector3.zero);
		startAnimal(animal, 25, 0, 0);
		return animal;
	}

	/// <summary>
	/// A body that the scripts see by its tag only: it has no behaviour of its own.
	/// </summary>
	public static GameObject body(string tag, Vector3 position)
	{
		GameObject body = new GameObject(tag);
		body.tag = tag;
		body.layer = Scene.ANIMAL_LAYER;
		body.transform.position = position;
		body.AddComponent<SphereCollider>();
		body.AddComponent<Rigidbody>();
		return body;
	}

	public static object call(object target, string method)
	{
		return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
	}

	public static int decision(AnimalController animal)
	{
		return (int)typeof(AnimalController).GetField("current_decision", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animal);
	}

	public static float distance(Component a, Component b)
	{
		return Vector3.Distance(a.transform.position, b.transform.position);
	}
}
