/*
 * Drives AnimalController through whole scenes. Each test resets the shared world; places animals,
 * food, water, waypoints, the player or bare tagged bodies; starts them with one engine step; then
 * advances time with Engine.Step or Engine.Run. It then checks the animal's description,
 * transform, rigidbody and chosen decision. Private members such as current_decision, assessWorld
 * and makeDecision are reached by reflection through TestWorld. Descriptions are changed only
 * after the step that starts the animal. attackAfterFirstHit and tint build setups that several
 * tests continue from.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The animal jobs, each in a scene built as the example builds it and run on the engine's loop.
public class AnimalTests
{
	// The network's outputs, in the order of makeDecision's comment.
	private const int HERD = 0, FLEE = 3, ATTACK = 4, EXPLORE = 6;

	/// <summary>
	/// Checks the timers over one start step plus four seconds of running, against needs scaled by
	/// the genome drawn at start.
	/// </summary>
	[Fact]
	public void startGivesDescriptionAndTimers()
	{
		TestWorld.reset(TestWorld.FAR);
		AnimalController animal = Scene.makeAnimal("a", Vector3.zero);
		// One step starts the animal, so its description exists before it is read.
		Engine.Step();
		Animal desc = animal.getAnimalDesc();
		Assert.NotNull(desc);
		// Kept so that the check below measures only the age added during the run.
		float age = desc.age;

		Engine.Run(4.0f);
		// Ticks at 0, 2 and 4 s for hunger, thirst and age; at 0 and 3 s for lust.
		Assert.Equal(0.03f * desc.genome.food_metabolic_rate, desc.hunger, 4);
		Assert.Equal(0.03f * desc.genome.water_metabolic_rate, desc.thirst, 4);
		// Age was read after the start step, so only the ticks at 2 and 4 s count toward the added
		// 1.0.
		Assert.Equal(age + 1.0f, desc.age, 4);
		Assert.Equal(0.2f, desc.lust, 4);
		// Scale grows linearly until age 12.5 and then holds. Age 10 gives 0.25 + 0.4 = 0.65, and
		// at 12.5 both branches meet at 0.75.
		Assert.Equal(desc.age < 12.5f ? 0.25f + desc.age / 25f : 0.75f, animal.transform.localScale.x, 4);
	}

	/// <summary>
	/// Covers three ends in one scene, with the animals 50 apart: growing past 12.5, dying of age
	/// near 100, and dying of damage, whose body is gone between 2 and 5.1 s later.
	/// </summary>
	[Fact]
	public void ageingGrowsFurAndDeathLeavesFluff()
	{
		TestWorld.reset(TestWorld.FAR);
		AnimalController young = Scene.makeAnimal("young", Vector3.zero);
		AnimalController old = Scene.makeAnimal("old", new Vector3(50, 0, 0));
		AnimalController hurt = Scene.makeAnimal("hurt", new Vector3(-50, 0, 0));
		TestWorld.startAnimal(young, 13f, 0, 0);
		TestWorld.startAnimal(old, 99.8f, 0, 0);

		// Damage is sent as a message. A hit of 0.5 leaves the animal alive, and a further 0.6
		// takes the total past full health and kills it.
		hurt.SendMessage("applyDamage", 0.5f);
		Assert.True(hurt.getAnimalDesc().alive);
		hurt.SendMessage("applyDamage", 0.6f);
		Assert.False(hurt.getAnimalDesc().alive);
		// The damage death leaves a fluff object at once, found by the name its prefab copy gets.
		Assert.NotNull(GameObject.Find("fluff(Clone)"));

		Engine.Run(2.0f);
		// Age 13 is past 12.5, so the young animal has the grown fur texture and the full 0.75
		// scale.
		Assert.Same(Resources.Load("Textures/fur1"), young.renderer.material.mainTexture);
		Assert.Equal(0.75f, young.transform.localScale.x);
		// Started at 99.8, the old animal dies of age within two seconds.
		Assert.False(old.getAnimalDesc().alive);
		// Unity's overloaded == treats a destroyed object as null, so this checks that the dead
		// body still exists.
		Assert.True(hurt != null);

		Engine.Run(3.1f);
		// By 5.1 s after the hit, the damaged body is destroyed, while the body that died of age
		// still exists.
		Assert.True(hurt == null);
		Assert.True(old != null);
	}

	/// <summary>
	/// The eater stands on a food point and the drinker on a water point, 40 apart, each needing
	/// 0.9. Only the matching activity must be on after the start step, and four seconds of it must
	/// bring the need below 0.85.
	/// </summary>
	[Fact]
	public void needsFallInsideFoodAndWaterTriggers()
	{
		TestWorld.reset(TestWorld.FAR);
		Scene.makeFoodPoint(new Vector3(20, 0, 0));
		Scene.makeWaterPoint(new Vector3(-20, 0, 0));
		AnimalController eater = Scene.makeAnimal("eater", new Vector3(20, 0, 0));
		AnimalController drinker = Scene.makeAnimal("drinker", new Vector3(-20, 0, 0));
		// Same age, gender codes 0 and 1, and lust 0; the need is raised only after the start
		// step.
		TestWorld.startAnimal(eater, 20, 0, 0).hunger = 0.9f;
		TestWorld.startAnimal(drinker, 20, 1, 0).thirst = 0.9f;
		Assert.True(eater.isEating && !eater.isDrinking);
		Assert.True(drinker.isDrinking && !drinker.isEating);

		Engine.Run(4.0f);
		Assert.True(eater.getAnimalDesc().hunger < 0.85f);
		Assert.True(drinker.getAnimalDesc().thirst < 0.85f);
	}

	/// <summary>
	/// Fear and decision follow what the animal sees. With nothing near, fear is zero and it
	/// explores.
	/// </summary>
	[Fact]
	public void decisionFollowsTheAssessedWorld()
	{
		AnimalController animal = TestWorld.lone(TestWorld.FAR);
		Engine.Run(0.5f);
		Assert.Equal(0f, animal.getAnimalDesc().fear_level, 3);
		Assert.Equal(EXPLORE, TestWorld.decision(animal));

		// The player coming near raises the fear, a hunter more.
		GameObject.Find("player").transform.position = new Vector3(4, 0, 0);
		Engine.Run(0.5f);
		// A player 4 away gives fear between 0.3 and 0.5. A bare hunter body 2 away pushes fear
		// past 0.8 and the decision to flee.
		Assert.InRange(animal.getAnimalDesc().fear_level, 0.3f, 0.5f);
		TestWorld.body("hunter", new Vector3(2, 0, 0));
		Engine.Run(0.5f);
		Assert.True(animal.getAnimalDesc().fear_level > 0.8f);
		Assert.Equal(FLEE, TestWorld.decision(animal));
	}

	/// <summary>
	/// Compares makeDecision's choice with the untrained network's own decideAction on the same
	/// assessWorld inputs.
	/// </summary>
	[Fact]
	public void untrainedNetworkDecidesWithAnOutputPerAction()
	{
		// The animal knows food and water where it stands, so that every action can be prepared.
		TestWorld.reset(TestWorld.FAR);
		Scene.makeFoodPoint(Vector3.zero);
		Scene.makeWaterPoint(Vector3.zero);
		AnimalController animal = Scene.makeAnimal("a", Vector3.zero);
		TestWorld.startAnimal(animal, 25, 0, 0);
		Engine.Step();
		// Switches the animal to the untrained network; the assert confirms that the switch took.
		animal.toggleNeuralNetworkType();
		Assert.True(animal.useUnTrainedNetwork());

		// The untrained network is a private static field, so every AnimalController shares the
		// one instance.
		NeuralNetwork untrained = (NeuralNetwork)typeof(AnimalController).GetField("stupid_network", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		float[] inputs = (float[])TestWorld.call(animal, "assessWorld");
		// Seven outputs, one for each action index from HERD (0) to EXPLORE (6).
		Assert.Equal(7, untrained.evaluate(inputs).Length);
		int expected = untrained.decideAction(inputs);
		// Invoked directly, so that the decision comes from these inputs rather than from the next
		// scheduled call.
		TestWorld.call(animal, "makeDecision");
		Assert.Equal(expected, TestWorld.decision(animal));
	}

	/// <summary>
	/// Waypoints at 0, 6 and 12 form a chain, with food at 18 and water at -6 one 6-unit step
	/// beyond each end. The hungry animal starts near 0 and the thirsty one near 12, so each must
	/// walk the whole chain to its source.
	/// </summary>
	[Fact]
	public void hungryAndThirstyAnimalsFollowThePathsToFoodAndWater()
	{
		TestWorld.reset(TestWorld.FAR);
		for( int x = 0 ; x <= 12 ; x += 6 )
		{
			Scene.makeWaypoint(new Vector3(x, 0, 0));
		}
		Scene.makeFoodPoint(new Vector3(18, 0, 0));
		Scene.makeWaterPoint(new Vector3(-6, 0, 0));
		// Sated animals at the sources make them known, as in the example.
		Scene.makeAnimal("feeder", new Vector3(18, 0, 0));
		Scene.makeAnimal("waterer", new Vector3(-6, 0, 0));
		AnimalController hungry = Scene.makeAnimal("hungry", new Vector3(1, 0, -2));
		AnimalController thirsty = Scene.makeAnimal("thirsty", new Vector3(11, 0, -2));
		TestWorld.startAnimal(hungry, 25, 0, 0).hunger = 0.9f;
		TestWorld.startAnimal(thirsty, 25, 0, 0).thirst = 0.9f;
		// Exactly one source of each kind is registered before the walk starts.
		Assert.Single(WorldInfo.getFoodSources());
		Assert.Single(WorldInfo.getWaterSources());

		// Runs up to 1000 steps, stopping as soon as both animals have arrived and started their
		// activity.
		for( int i = 0 ; i < 1000 && !(hungry.isEating && thirsty.isDrinking) ; i++ )
		{
			Engine.Step();
		}
		// Arrival tolerances differ: within 1.5 at the food, within 2.5 at the water.
		Assert.True(Vector3.Distance(hungry.transform.position, new Vector3(18, 0, 0)) < 1.5f);
		Assert.True(Vector3.Distance(thirsty.transform.position, new Vector3(-6, 0, 0)) < 2.5f);
		float hunger = hungry.getAnimalDesc().hunger;
		float thirst = thirsty.getAnimalDesc().thirst;
		Engine.Run(4f);
		// Four more seconds at the source must lower the need that brought the animal there.
		Assert.True(hungry.getAnimalDesc().hunger < hunger);
		Assert.True(thirsty.getAnimalDesc().thirst < thirst);
	}

	/// <summary>
	/// A hunter body 3 away must drive the animal more than 6 away within three seconds.
	/// </summary>
	[Fact]
	public void fleesFromANearHunter()
	{
		AnimalController animal = TestWorld.lone(TestWorld.FAR);
		GameObject hunter = TestWorld.body("hunter", new Vector3(3, 0, 0));
		Engine.Run(3f);
		Assert.True(TestWorld.distance(animal, hunter.transform) > 6f);
	}

	[Fact]
	public void herdsTowardANearPlayer()
	{
		// A player 6 away is herded toward. After five seconds the decision is HERD and the gap is
		// under 4.
		AnimalController animal = TestWorld.lone(new Vector3(6, 0, 0));
		GameObject player = GameObject.Find("player");
		Engine.Run(5f);
		Assert.Equal(HERD, TestWorld.decision(animal));
		Assert.True(TestWorld.distance(animal, player.transform) < 4f);
	}

	/// <summary>
	/// Tracks speed each step. top is the highest speed seen. braked records a drop below 0.1 after
	/// exceeding 1. dropped records any single step that loses more than 0.5, so braking must be
	/// gradual. The loop ends once the animal has reached about 3, braked and stopped, or after
	/// 3000 steps.
	/// </summary>
	[Fact]
	public void exploresByIdlingMovingAndBraking()
	{
		AnimalController animal = TestWorld.lone(TestWorld.FAR);
		// Without drag it reaches its top speed, which it then holds.
		animal.rigidbody.drag = 0;
		// Just past the first decision, which must be to explore.
		Engine.Run(0.52f);
		Assert.Equal(EXPLORE, TestWorld.decision(animal));

		float top = 0, last = 0;
		bool braked = false, dropped = false;
		for( int i = 0 ; i < 3000 && !(braked && top > 2.99f && animal.rigidbody.velocity.magnitude == 0) ; i++ )
		{
			Engine.Step();
			float speed = animal.rigidbody.velocity.magnitude;
			braked |= top > 1f && speed < 0.1f;
			dropped |= last - speed > 0.5f;
			// last carries this step's speed into the next step's drop check.
			top = Math.Max(top, last = speed);
		}
		Assert.True(top > 2.99f && braked && !dropped);
		// Braking ends at an exact standstill, not at a creeping velocity.
		Assert.Equal(0f, animal.rigidbody.velocity.magnitude);
	}

	// Both attack with the drag of deep ground, so that a contact lasts; returns after the first hit.
	private static AnimalController[] attackAfterFirstHit()
	{
		TestWorld.reset(TestWorld.FAR);
		AnimalController attacker = Scene.makeAnimal("attacker", Vector3.zero);
		AnimalController target = Scene.makeAnimal("target", new Vector3(1, 0, 0));
		// Both animals are started at 25 with the same gender code and lust 1. The attacker gets
		// aggression 2 and full fighting energy; the target gets no aggression.
		Animal desc = TestWorld.startAnimal(attacker, 25, 0, 1);
		desc.genome.aggression = 2f;
		desc.fighting_energy = 1f;
		TestWorld.startAnimal(target, 25, 0, 1).genome.aggression = 0f;
		attacker.rigidbody.drag = target.rigidbody.drag = 10f;
		// Steps until the target's health leaves 1, at most 500 steps. That one hit must cost
		// exactly 0.1.
		for( int i = 0 ; i < 500 && target.getAnimalDesc().health == 1f ; i++ )
		{
			Engine.Step();
		}
		Assert.Equal(0.9f, target.getAnimalDesc().health, 3);
		return new AnimalController[] { attacker, target };
	}

	/// <summary>
	/// Hits repeat every half second: at 0.48 s health is still 0.9, and by 0.52 s it is 0.8. Each
	/// hit costs the attacker 0.3 fighting energy, so 1 − 2 × 0.3 leaves 0.4.
	/// </summary>
	[Fact]
	public void attackDamagesTheTouchedTargetEveryHalfSecond()
	{
		AnimalController[] pair = attackAfterFirstHit();
		// Held on attack: a changed decision would end it.
		pair[0].CancelInvoke("makeDecision");
		Engine.Run(0.48f);
		Assert.Equal(0.9f, pair[1].getAnimalDesc().health, 3);
		Engine.Run(0.04f);
		Assert.Equal(0.8f, pair[1].getAnimalDesc().health, 3);
		Assert.Equal(0.4f, pair[0].getAnimalDesc().fighting_energy, 3);
	}

	/// <summary>
	/// Moving the target 300 away ends contact. The target must take no more damage, while the
	/// attacker's hunger keeps rising, so only the attack has stopped.
	/// </summary>
	[Fact]
	public void endOfContactStopsOnlyTheAttack()
	{
		AnimalController[] pair = attackAfterFirstHit();
		// Held on attack, so that only the end of contact can stop it.
		pair[0].CancelInvoke("makeDecision");
		pair[1].transform.position = new Vector3(300, 0, 0);
		// One step lets the separation take effect before the baseline values are read.
		Engine.Step();
		float hunger = pair[0].getAnimalDesc().hunger;
		float health = pair[1].getAnimalDesc().health;

		Engine.Run(4f);
		Assert.True(pair[0].getAnimalDesc().hunger > hunger);
		// Health may stay equal or grow; only a further hit fails this check.
		Assert.True(pair[1].getAnimalDesc().health >= health);
	}

	// Without aggression the attacker decides otherwise; after that the former target, once
	// apart, takes no more hits.
	[Fact]
	public void changedDecisionStopsTheAttack()
	{
		AnimalController[] pair = attackAfterFirstHit();
		pair[0].getAnimalDesc().genome.aggression = 0f;
		// Steps until the attacker's scheduled decision, now without aggression, leaves ATTACK, at
		// most 500 steps.
		for( int i = 0 ; i < 500 && TestWorld.decision(pair[0]) == ATTACK ; i++ )
		{
			Engine.Step();
		}
		Assert.NotEqual(ATTACK, TestWorld.decision(pair[0]));
		// The target is moved away only after the decision changed, so loss of contact is not what
		// ended the attack here.
		pair[1].transform.position = new Vector3(300, 0, 0);
		Engine.Step();
		float health = pair[1].getAnimalDesc().health;

		Engine.Run(4f);
		Assert.True(pair[1].getAnimalDesc().health >= health);
	}

	// Also the start of a baby: it keeps the description made from its parents.
	[Fact]
	public void matingMakesABabyOfBothParents()
	{
		// Female and male stand half a unit apart, both at lust 1. Every public trait is set to
		// 1.5 on the mother and 0.5 on the father, so that an inherited value can be told from a
		// mutated one.
		TestWorld.reset(TestWorld.FAR);
		AnimalController female = Scene.makeAnimal("female", Vector3.zero);
		AnimalController male = Scene.makeAnimal("male", new Vector3(0.5f, 0, 0));
		Animal mother = TestWorld.startAnimal(female, 25, Animal.FEMALE_GENDER, 1);
		Animal father = TestWorld.startAnimal(male, 25, Animal.MALE_GENDER, 1);
		FieldInfo[] traits = typeof(GeneticCode).GetFields(BindingFlags.Public | BindingFlags.Instance);
		foreach( FieldInfo trait in traits )
		{
			trait.SetValue(mother.genome, 1.5f);
			trait.SetValue(father.genome, 0.5f);
		}

		Engine.Run(1f);
		// The baby must be the one tagged animal named as an instantiated prefab copy.
		GameObject[] babies = Array.FindAll(GameObject.FindGameObjectsWithTag("animal"), a => a.name == "animal(Clone)");
		Assert.Single(babies);
		// Mating spends the mother's lust, dropping it from 1 to below 0.2.
		Assert.True(mother.lust < 0.2f);
		Animal baby = babies[0].GetComponent<AnimalController>().getAnimalDesc();
		// An age under 2 shows that the baby did not take a parent's age of 25.
		Assert.True(baby.age < 2f);
		int inherited = 0;
		foreach( FieldInfo trait in traits )
		{
			float value = (float)trait.GetValue(baby.genome);
			if( value == 1.5f || value == 0.5f )
			{
				inherited++;
			}
			// Every trait, inherited or mutated, must lie between 0 and MAX_VARIANCE.
			Assert.InRange(value, 0f, GeneticCode.MAX_VARIANCE);
		}
		// At least one trait must match a parent's value exactly; the rest may be mutations.
		Assert.True(inherited > 0);
	}

	[Fact]
	public void clickLogsTheAnimalsState()
	{
		// Console output is redirected while the click is handled, then restored before the
		// checks.
		AnimalController animal = TestWorld.lone(TestWorld.FAR);
		Animal desc = animal.getAnimalDesc();
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Engine.Click(animal.gameObject);
		Console.SetOut(console);
		Assert.Contains("Age: 25", log.ToString());
		Assert.Contains("Health: 1", log.ToString());
		// Hunger is logged multiplied by the genome's greed, with no space after its colon, unlike
		// Age and Health.
		Assert.Contains("Hunger:" + desc.hunger * desc.genome.greed, log.ToString());
		Assert.Contains("Fear:", log.ToString());
	}

	/// <summary>
	/// Builds a lone animal and overwrites its health, hunger and thirst. After one step it reads
	/// back the material's light color; the light direction's y must be 1 in every case.
	/// </summary>
	private static Color tint(float health, float hunger, float thirst)
	{
		AnimalController animal = TestWorld.lone(TestWorld.FAR);
		Animal desc = animal.getAnimalDesc();
		desc.health = health;
		desc.hunger = hunger;
		desc.thirst = thirst;
		Engine.Step();
		Vector4 light = animal.renderer.material.GetVector("_LightDirection0");
		Assert.Equal(1f, light.y, 4);
		return animal.renderer.material.GetColor("_MyLightColor0");
	}

	/// <summary>
	/// Each case has one dominant need: health lost 0.6, hunger 0.8 or thirst 0.6. That need lifts
	/// red to 0.8, green to 0.9 or blue to 0.8, while the other checked channel stays at 0.5.
	/// </summary>
	[Fact]
	public void tintFollowsTheDominantNeed()
	{
		Color hurt = tint(0.4f, 0.2f, 0.1f);
		Assert.Equal(0.8f, hurt.r, 4);
		Assert.Equal(0.5f, hurt.g, 4);

		Color hungry = tint(1f, 0.8f, 0f);
		Assert.Equal(0.9f, hungry.g, 4);
		Assert.Equal(0.5f, hungry.b, 4);

		Color thirsty = tint(1f, 0.2f, 0.6f);
		Assert.Equal(0.8f, thirsty.b, 4);
		Assert.Equal(0.5f, thirsty.g, 4);
	}

	[Fact]
	public void vitalityCountsHealthHungerAndThirst()
	{
		// Two animals stand 100 apart. After half a second, health 0.5 with hunger 0.8 must leave
		// vitality below 60% of the healthy animal's.
		TestWorld.reset(TestWorld.FAR);
		AnimalController healthy = Scene.makeAnimal("healthy", Vector3.zero);
		AnimalController hurt = Scene.makeAnimal("hurt", new Vector3(100, 0, 0));
		TestWorld.startAnimal(healthy, 25, 0, 0);
		Animal desc = TestWorld.startAnimal(hurt, 25, 0, 0);
		desc.health = 0.5f;
		desc.hunger = 0.8f;
		Engine.Run(0.5f);
		Assert.True(desc.vitality_level < healthy.getAnimalDesc().vitality_level * 0.6f);
	}
}
