/*
 * Exercises the world side directly: waypoints linking and registering food sources, A* routes
 * over those links, food and water points growing, hunters chasing and fleeing, collision
 * avoidance, the state machine with a recording action, flocking, and the trimmed world snapshot.
 * Scene tests reset the static world first and take one Engine.Step, so that new objects link and
 * register before the asserts. State-machine and snapshot tests build CurrentWorldState themselves
 * from given or overlapped colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The waypoint graph, routes, food and water points, hunters, the state machine and the world
// snapshot, each in a scene built as the example builds it.
public class WorldTests
{
	/// <summary>
	/// True when from has a registered connection ending at to; direction matters.
	/// </summary>
	private static bool linked(Waypoint from, Waypoint to)
	{
		return WorldInfo.getConnections(from.getID()).Exists(c => c.getToWaypoint() == to);
	}

	[Fact]
	public void waypointsLinkTellAnimalsAndAreDroppedAtFood()
	{
		// a and b are 5 apart and c is 15 from b, so the link range lies between those two
		// distances, and links run both ways.
		TestWorld.reset(TestWorld.FAR);
		Waypoint a = Scene.makeWaypoint(Vector3.zero);
		Waypoint b = Scene.makeWaypoint(new Vector3(5, 0, 0));
		Waypoint c = Scene.makeWaypoint(new Vector3(20, 0, 0));
		AnimalController near = Scene.makeAnimal("near", new Vector3(1, 0, 1));
		Scene.makeFoodPoint(new Vector3(50, 0, 0));
		AnimalController eater = Scene.makeAnimal("eater", new Vector3(50, 0, 0));
		Engine.Step();

		Assert.True(linked(a, b) && linked(b, a));
		Assert.False(linked(a, c) || linked(b, c) || linked(c, a) || linked(c, b));
		// Waypoints are parented under the object tagged nodeGroup.
		Assert.Same(GameObject.FindWithTag("nodeGroup").transform, a.transform.parent);
		Assert.True(near.getCloseWaypoints().ContainsKey(a.getID()));
		Assert.True(near.getCloseWaypoints().ContainsKey(b.getID()));

		// The food point adds one waypoint and registers it as the only food source; no water
		// source exists.
		Waypoint dropped = Assert.Single(WorldInfo.getFoodSources());
		// Compared as strings, so float differences below the printed precision don't fail the
		// check.
		Assert.Equal(new Vector3(50, 0, 0).ToString(), dropped.transform.position.ToString());
		// The new waypoint becomes known to the eater one step after it is added.
		Engine.Step();
		Assert.True(eater.getCloseWaypoints().ContainsKey(dropped.getID()));
		Assert.Empty(WorldInfo.getWaterSources());
	}

	[Fact]
	public void aStarFindsTheCheapestRoute()
	{
		// The route via cheap costs √43.25 + √43.25 ≈ 13.15, and the route via dear costs √53 +
		// √40 ≈ 13.60. Yet dear is nearer the goal (6.32 against 6.58), so a search led by
		// nearness alone would take dear.
		TestWorld.reset(TestWorld.FAR);
		Waypoint start = Scene.makeWaypoint(Vector3.zero);
		// The dearer route passes the waypoint nearest the goal.
		Waypoint cheap = Scene.makeWaypoint(new Vector3(6.5f, 0, 1));
		Waypoint dear = Scene.makeWaypoint(new Vector3(7, 0, -2));
		Waypoint goal = Scene.makeWaypoint(new Vector3(13, 0, 0));
		Waypoint away = Scene.makeWaypoint(new Vector3(100, 0, 0));
		Engine.Step();

		Connection[] route = Pathfind.AStar(start, goal);
		// Two connections, start to cheap and then cheap to goal; start and goal, 13 apart, are
		// not linked directly.
		Assert.Equal(2, route.Length);
		Assert.Same(start, route[0].getFromWaypoint());
		Assert.Same(cheap, route[0].getToWaypoint());
		Assert.Same(goal, route[1].getToWaypoint());
		// A waypoint with no connected route gives null, and a route to itself gives an empty
		// array.
		Assert.Null(Pathfind.AStar(start, away));
		Assert.Empty(Pathfind.AStar(dear, dear));
	}

	[Fact]
	public void foodPointGrowsAndDropsOntoWhatItsRayHits()
	{
		// The sphere of radius 1 centred at y −6 has its top at y −5, below the food point. After
		// one step, the food point stands at y 5.
		TestWorld.reset(TestWorld.FAR);
		GameObject ground = new GameObject("ground");
		ground.transform.position = new Vector3(0, -6, 0);
		ground.AddComponent<SphereCollider>().radius = 1;
		foodPointCScript food = Scene.makeFoodPoint(Vector3.zero);
		Engine.Step();
		Assert.Equal(new Vector3(0, 5, 0).ToString(), food.transform.position.ToString());

		// The projector angle starts between 7.5 and 15, the spot light matches it, and the child
		// sphere's radius is angle / 14 (14 would give radius 1). After 30 s the angle must have
		// grown.
		float angle = food.GetComponent<Projector>().fieldOfView;
		Assert.InRange(angle, 7.5f, 15f);
		Assert.Equal(angle, food.GetComponent<Light>().spotAngle);
		Assert.Equal(angle / 14, food.gameObject.GetComponentInChildren<SphereCollider>().radius, 4);
		Engine.Run(30f);
		Assert.True(food.GetComponent<Projector>().fieldOfView > angle);
	}

	[Fact]
	public void waterPointMovesItsWaterAsItGrows()
	{
		TestWorld.reset(TestWorld.FAR);
		waterPointCScript water = Scene.makeWaterPoint(Vector3.zero);
		Transform surface = GameObject.Find("water").transform;
		Engine.Step();
		// The surface's local z starts between 9.9 and 9.95 and must fall as the point grows.
		float z = surface.localPosition.z;
		Assert.InRange(z, 9.9f, 9.95f);
		Engine.Run(30f);
		Assert.True(surface.localPosition.z < z);
	}

	[Fact]
	public void hunterChasesAnimalsAndFleesThePlayer()
	{
		TestWorld.reset(TestWorld.FAR);
		// An animal-tagged body 8 away must be within 5 of the hunter after two seconds.
		HunterController hunter = Scene.makeHunter(Vector3.zero);
		GameObject prey = TestWorld.body("animal", new Vector3(8, 0, 0));
		Engine.Run(2f);
		Assert.True(TestWorld.distance(hunter, prey.transform) < 5f);

		// In a fresh scene with the player 1.5 away, the hunter must exceed speed 3 within 0.2 s
		// and be more than 3 from the player by 2 s.
		GameObject player = TestWorld.reset(new Vector3(1.5f, 0, 0));
		hunter = Scene.makeHunter(Vector3.zero);
		// Sensed after the player and farther off: the near player still gets the sudden push.
		TestWorld.body("rock", new Vector3(0, 0, 5));
		Engine.Run(0.2f);
		Assert.True(hunter.rigidbody.velocity.magnitude > 3f);
		Engine.Run(1.8f);
		Assert.True(TestWorld.distance(hunter, player.transform) > 3f);
	}

	// One animal passes wide, one moves away, one comes straight on: only the last is avoided.
	[Fact]
	public void collisionAvoidanceTurnsFromAnAnimalOnCourseToHit()
	{
		// Self stays at the origin while all three others move at −2 along x. passing, at (3,0,3),
		// crosses x = 0 still 3 away in z. leaving, at (−2,0,0), moves away. coming, at (3,0,0),
		// heads straight at the origin.
		TestWorld.reset(TestWorld.FAR);
		GameObject self = TestWorld.body("hunter", Vector3.zero);
		GameObject passing = TestWorld.body("animal", new Vector3(3, 0, 3));
		GameObject leaving = TestWorld.body("animal", new Vector3(-2, 0, 0));
		GameObject coming = TestWorld.body("animal", new Vector3(3, 0, 0));
		passing.rigidbody.velocity = leaving.rigidbody.velocity = coming.rigidbody.velocity = new Vector3(-2, 0, 0);
		CurrentWorldState world = new CurrentWorldState();
		CollisionDetection detection = new CollisionDetection(world, self);
		detection.detectTarget(passing.collider, TestWorld.distance(self.transform, passing.transform));
		detection.detectTarget(leaving.collider, 2f);
		// Neither of the first two gives any avoidance at strength 4.
		Assert.Equal(0f, detection.calcAvoidance(4f).magnitude);
		detection.detectTarget(coming.collider, 3f);
		// Avoidance has the full strength 4 and points along −x, away from the coming body, which
		// becomes the world's target.
		Assert.Equal(new Vector3(-4, 0, 0).ToString(), detection.calcAvoidance(4f).ToString());
		Assert.Same(coming.collider, world.target);
	}

	/// <summary>
	/// Action that only logs each call as name.phase, so that the order of prepare, execute and
	/// finalise can be checked.
	/// </summary>
	private class Recorder : Action
	{
		private string name;
		private List<string> log;

		public Recorder(string name, List<string> log) : base(null)
		{
			this.name = name;
			this.log = log;
		}

		public override void prepare(CurrentWorldState curWorld, FSMachine fsm) { log.Add(name + ".prepare"); }
		public override void execute(CurrentWorldState curWorld, FSMachine fsm) { log.Add(name + ".execute"); }
		public override void finalise(CurrentWorldState curWorld, FSMachine fsm) { log.Add(name + ".finalise"); }
	}

	[Fact]
	public void stateMachineMovesOnEvents()
	{
		List<string> log = new List<string>();
		FSMachine fsm = new FSMachine();
		fsm.addState("A", new Recorder("A", log));
		fsm.addState("B", new Recorder("B", log));
		Assert.True(fsm.addTransition("A", "B", "go"));
		// Adding a transition to a state that was never added returns false.
		Assert.False(fsm.addTransition("A", "C", "go"));
		fsm.setInitialState("A");

		// The first tick prepares and executes A. The unmatched event stay leaves A current and
		// logs nothing.
		fsm.processTick(null);
		fsm.sendEvent("stay");
		Assert.Equal("A", fsm.getCurrentStateName());
		// Between them, go and the next tick finalise A, prepare B and execute B, in that order.
		fsm.sendEvent("go");
		fsm.processTick(null);
		Assert.Equal("B", fsm.getCurrentStateName());
		Assert.Equal(new[] { "A.prepare", "A.execute", "A.finalise", "B.prepare", "B.execute" }, log);
	}

	[Fact]
	public void flockActionFollowsANearPlayerAndIdlesWhenFar()
	{
		// The player is 4.5 from the boid, and the idle state only records. Each tick rebuilds the
		// world from the colliders within FlockAction.radius before the machine runs.
		GameObject player = TestWorld.reset(new Vector3(4.5f, 0, 0));
		GameObject boid = TestWorld.body("animal", Vector3.zero);
		FSMachine fsm = new FSMachine();
		fsm.addState("Follow", new FlockAction(boid, FlockAction.radius));
		fsm.addState("Idle", new Recorder("Idle", new List<string>()));
		fsm.addTransition("Follow", "Idle", "doIdle");
		fsm.setInitialState("Follow");
		CurrentWorldState world = new CurrentWorldState();
		System.Action<int> tick = steps =>
		{
			for( int i = 0 ; i < steps ; i++ )
			{
				Engine.Step();
				world.setCurrentWorldState(Physics.OverlapSphere(boid.transform.position, FlockAction.radius));
				fsm.processTick(world);
			}
		};

		tick(300);
		Assert.Equal("Follow", fsm.getCurrentStateName());
		// After 300 steps the boid is still following and within 3.5 of the player.
		Assert.True(TestWorld.distance(boid.transform, player.transform) < 3.5f);

		// Moved 50 away, the player leaves the radius, and within 50 steps the machine reaches
		// Idle through doIdle.
		player.transform.position = new Vector3(50, 0, 0);
		tick(50);
		Assert.Equal("Idle", fsm.getCurrentStateName());
	}

	// A world of animals only, with none near: nothing pulls the boid toward the origin.
	[Fact]
	public void flockActionWithNoNeighbourHasNoCohesion()
	{
		// The boid starts 4 from the player, and the mask keeps only animal-layer colliders in
		// each world. After 50 steps it must still be within 4.5, which a drift toward the origin
		// would break.
		TestWorld.reset(new Vector3(24, 0, 0));
		GameObject boid = TestWorld.body("animal", new Vector3(20, 0, 0));
		FSMachine fsm = new FSMachine();
		fsm.addState("Follow", new FlockAction(boid, FlockAction.radius));
		fsm.setInitialState("Follow");
		for( int i = 0 ; i < 50 ; i++ )
		{
			Engine.Step();
			fsm.processTick(new CurrentWorldState(Physics.OverlapSphere(boid.transform.position, FlockAction.radius, 1 << Scene.ANIMAL_LAYER)));
		}
		Assert.True(TestWorld.distance(boid.transform, GameObject.Find("player").transform) < 4.5f);
	}

	[Fact]
	public void worldSnapshotKeepsAnimalsAndPlayerWithinTheRadius()
	{
		// The player at 3 and the near animal at 5 are kept, in the given order. The animal at 15
		// is dropped, and so is the hunter, though it is nearest at 2.
		GameObject player = TestWorld.reset(new Vector3(3, 0, 0));
		GameObject self = TestWorld.body("animal", Vector3.zero);
		GameObject near = TestWorld.body("animal", new Vector3(0, 0, 5));
		GameObject far = TestWorld.body("animal", new Vector3(0, 0, 15));
		GameObject hunter = TestWorld.body("hunter", new Vector3(2, 0, 0));
		CurrentWorldState world = new CurrentWorldState(new Collider[] { player.collider, near.collider, far.collider, hunter.collider });
		Assert.Equal(new Collider[] { player.collider, near.collider }, world.getTrimNearbyColliders(self));
	}
}
