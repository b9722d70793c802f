using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Drives one animal: timers update its needs, a shared network picks one of seven actions every
/// half second, and the chosen action runs each physics step.
/// </summary>
public class AnimalController : MonoBehaviour 
{
	/// <summary>
	/// Slots of the count array returned by sortNearbyAnimals.
	/// </summary>
	public const int NEARBY_MATES		= 0;
	public const int NEARBY_SAMESEX		= 1;
	public const int NEARBY_PREDATORS	= 2;
	
	/// <summary>
	/// Positions of the network inputs built in assessWorld; LIBIDO_INDEX is the last, so
	/// VITALITY_INDEX + LIBIDO_INDEX + 1 gives the input count of 8.
	/// </summary>
	public const int VITALITY_INDEX		= 0;
	public const int HUNGER_INDEX		= 1;
	public const int DIST_FOOD_INDEX	= 2;
	public const int THIRST_INDEX		= 3;
	public const int DIST_WATER_INDEX	= 4;
	public const int FEAR_INDEX			= 5;
	public const int AGRESSION_INDEX	= 6;
	public const int LIBIDO_INDEX		= 7;

	/// <summary>
	/// Each value is both an index into actions and action_name and the meaning of an output of the
	/// decision network, so the order must match the network's outputs.
	/// </summary>
	private const int HERD_ACTION		= 0;
	private const int EAT_ACTION		= 1;
	private const int DRINK_ACTION		= 2;
	private const int FLEE_ACTION		= 3;
	private const int ATTACK_ACTION		= 4;
	private const int MATE_ACTION		= 5;
	private const int EXPLORE_ACTION	= 6;


	private static string[] action_name = {"herd", "eat", "drink", "flee", 
			"attack", "mate", "explore"};

	/// <summary>
	/// Shared by all animals; built once by the first animal that initialises.
	/// </summary>
	private static NeuralNetwork network 			= null;
	private static NeuralNetwork stupid_network		= null;
	private int current_decision;

	private const float MAX_WANDER_SPEED	= 3f;
	private const float MAX_SPEED			= 5f;
	private const float WANDER_ACC			= 2f;
	private const float MAX_ACC				= 4f;

	private float wanderSpeed;
	private float maxSpeed;
	private float wanderAcc;
	private float maxAcc;
	private float maxIdleTime;
	private float maxWanderTime;

	private const float ALERT_RADIUS 		= 5.0f;
	private const float MAX_IDLE_TIME 		= 5.0f;
	private const float MAX_WANDER_TIME 	= 10.0f;

	private Collider[] nearbyObjects;												// All objects within alert range
	
	private Collider 	nearest_mate;
	private float 		dist_nearest_mate;

	private Collider 	nearest_predator;
	private float 		dist_nearest_pred;
	
	private Collider 	nearest_same_sex;
	private float 		dist_nearest_same_sex;
	
	private GameObject player;
	
	private Animal animal_desc;
	
	private bool drawPath = true;
	private Hashtable closeWaypoints;
	private Collider[] closeBoids;
	private bool justCreateWP 		= false;

	private NNAction[] actions;

	public bool isEating 			= false;
	public bool isDrinking 			= false;
	public bool hungryAtStart 		= false;
	public bool thirstyAtStart 		= false;

	/// <summary>
	/// Selects the untrained network for this animal only; the trained one is still used to defuzz
	/// the outputs.
	/// </summary>
	public bool is_stupid 			= false;

	/// <summary>
	/// Called by the engine; a baby already initialised from its parents keeps that description.
	/// </summary>
	private void Start()
	{
		if( animal_desc == null )
		{
			init();
		}
	}

	public void init() 
	{ 
		animal_desc = new Animal();
		finishInit();
	}
	/// <summary>
	/// Offspring take their description from both parents; both must be initialised already.
	/// </summary>
	public void init(AnimalController mother, AnimalController father) 
	{ 
		animal_desc = new Animal(mother.animal_desc, father.animal_desc);
		finishInit();
	}
	/// <summary>
	/// Must run after animal_desc is set, since the hungry and thirsty start flags write into it.
	/// </summary>
	private void finishInit()
	{
		wanderSpeed = MAX_WANDER_SPEED;
		maxSpeed = MAX_SPEED;
		wanderAcc = WANDER_ACC;
		maxAcc = MAX_ACC;
		maxIdleTime = MAX_IDLE_TIME;
		maxWanderTime = MAX_WANDER_TIME;

		closeWaypoints = new Hashtable();
		// A baby decides before its first physics step, so its neighbours are taken here.
		closeBoids = Physics.OverlapSphere( gameObject.transform.localPosition, HerdAction.radius );
		
		// Needs an object named "player" in the scene, otherwise getFear fails when it reads its
		// position.
		player = GameObject.Find("player");
		
		// Loading is done once per run; later animals reuse the same network.
		if(network == null) 
		{
			NeuralNetworkParams nn_params 
				= NetworkParams.loadParamsFile("./Assets/Scripts/NeuralNetwork/Trained_Networks/Animal_NeuralNetwork.ann");
			network = new NeuralNetwork(0.7f);
			network.buildNetwork(nn_params);
		}

		if( stupid_network == null )
		{
			NeuralNetworkParams params_ = new NeuralNetworkParams();
			// Same input size as the trained network, 8, with one hidden layer of 8.
			params_.num_inputs = AnimalController.VITALITY_INDEX + AnimalController.LIBIDO_INDEX + 1;
			// One output per action, as the trained network has.
			params_.num_outputs = EXPLORE_ACTION + 1;
			params_.hidden_sizes = new int[1];
			params_.hidden_sizes[0] = AnimalController.VITALITY_INDEX + AnimalController.LIBIDO_INDEX + 1;
			stupid_network = new NeuralNetwork( 0.6f );
			stupid_network.buildNetwork( params_ );
		}

		// Sets the starting action; makeDecision runs at time zero and may change it before the
		// first physics step.
		current_decision = AnimalController.HERD_ACTION;

		// Array slots must line up with the action constants above, since FixedUpdate indexes it
		// by current_decision.
		actions = new NNAction[action_name.Length];
		actions[HERD_ACTION] 	= new HerdAction(gameObject);
		actions[EAT_ACTION] 	= new EatAction(gameObject, maxSpeed, maxAcc);
		actions[DRINK_ACTION] 	= new DrinkAction(gameObject, maxSpeed, maxAcc);
		actions[FLEE_ACTION] 	= new NNFleeAction(gameObject, maxSpeed, maxAcc);
		actions[ATTACK_ACTION] 	= new AttackAction(gameObject, maxSpeed, maxAcc);
		actions[MATE_ACTION] 	= new MateAction(gameObject, maxSpeed, maxAcc);
		actions[EXPLORE_ACTION] = new ExploreAction(gameObject, wanderAcc, wanderSpeed, 
			maxWanderTime, maxIdleTime);
		// Periodically the animal gets more hungry and thirsty, ages, makes the
		// decision on its next action, gains lust and fighting energy and heals.
		InvokeRepeating("gettingHungry", 0.0f, 2.0f);
		InvokeRepeating("gettingThirsty", 0.0f, 2.0f);
		InvokeRepeating("increaseAge", 0.0f, 2.0f);
		// Decisions run four times as often as the need timers, so an action can change several
		// times between need updates.
		InvokeRepeating("makeDecision", 0.0f, .5f);
		InvokeRepeating("increaseLust", 0.0f, 3.0f);
		InvokeRepeating("increaseFightingEnergy", 0.0f, 3.0f);
		InvokeRepeating("heal", 0.0f, 3.0f);
		
		isEating = false;
		isDrinking = false;
		// Newborn scale; increaseAge grows it from 0.25 to 0.75 by age 12.5.
		this.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
		
		// Applied after the timers are started, but the values still hold because the timers only
		// run later in the frame.
		if(hungryAtStart)
		{
			animal_desc.hunger = 0.9f;
		}
		if(thirstyAtStart)
		{
			animal_desc.thirst = 0.9f;
		}
	}
	
	private void FixedUpdate()
	{
		// Herd neighbours are refreshed only while herding, so getCloseBoids keeps returning the
		// last set otherwise.
		if( current_decision == AnimalController.HERD_ACTION )
		{
			closeBoids = Physics.OverlapSphere( gameObject.transform.localPosition, HerdAction.radius );
		}

		actions[current_decision].execute();
	}

	private string getStateString()
	{
		return (action_name[current_decision]);
	}
	
	private int getState()
	{
		return (current_decision);
	}
	
	public Animal getAnimalDesc()
	{
		return animal_desc;
	}
	
	private void Update()
	{
		if( nearest_mate != null )
		{
			Debug.DrawLine(transform.position, nearest_mate.transform.position, Color.magenta);
		}
		if( nearest_same_sex != null )
		{
			Debug.DrawLine(transform.position, nearest_same_sex.transform.position, Color.yellow);
		}
		if( nearest_predator != null )
		{
			Debug.DrawLine(transform.position, nearest_predator.transform.position, Color.red);
		}
		
		// The flag stops a new waypoint being created every frame until addCloseWaypoint reports
		// one in range.
		if(closeWaypoints.Count == 0 && !justCreateWP)
		{
			GameObject wp_object = Instantiate(Resources.Load("Prefabs/waypoint"), transform.position, Quaternion.identity) as GameObject;
			
			justCreateWP = true;
			// A waypoint dropped while eating or drinking is registered as a food or water source
			// at this spot.
			if(isEating)
				WorldInfo.addFoodSource(wp_object.GetComponent<Waypoint>());
			if(isDrinking)
				WorldInfo.addWaterSource(wp_object.GetComponent<Waypoint>());
		}
		
		if(drawPath)
		{
			bool drawActive = true;
			
			// Draws every other connection only, which halves the lines when each link is stored
			// in both directions.
			foreach(Connection conn in WorldInfo.getNetwork().ToArray())
			{
				if(drawActive == true)
				{
					Debug.DrawLine(conn.getFromWaypoint().transform.position, conn.getToWaypoint().transform.position, Color.white);
					drawActive = false;
				}
				else
				{
					drawActive = true;
				}
			}
		}
	}
	
	/**
	 * Updates the lighting effects on the animal. 
	 * Changes the light direction colour so that the dominant
	 * desire of the animal (Eat, Drink, Neither) is represented
	 * by a colour.
	 */
	private void LateUpdate() 
	{
		// Requires an object tagged "light"; the lookup runs every frame.
		Vector3 newDir = (GameObject.FindWithTag("light").transform.position - transform.position).normalized;
		gameObject.renderer.material.SetVector("_LightDirection0", new Vector4(newDir.x, newDir.y, newDir.z, 0));
		gameObject.renderer.material.SetVector("_LightDirection1", new Vector4(newDir.x, newDir.y, newDir.z, 0));
		
		Color col;
		// Health loss wins when it tops both hunger and thirst and tints red; hunger tints green;
		// otherwise thirst tints blue. Each channel maps 0..1 to 0.5..1.0, e.g. hunger 0.6 gives
		// green 0.8.
		if( (1 - animal_desc.health > animal_desc.hunger) && (1 - animal_desc.health > animal_desc.thirst))
		{
			col = new Color( ((1f - animal_desc.health)*0.5f + 0.5f), 0.5f, 0.5f, 0.1f);
		}
		else if( animal_desc.hunger > 1 - animal_desc.health && animal_desc.hunger > animal_desc.thirst )
		{
			col = new Color( 0.5f, animal_desc.hunger*0.5f + 0.5f, 0.5f, 0.1f);
		}
		else
		{
			col = new Color(0.5f, 0.5f, animal_desc.thirst*0.5f + 0.5f, 0.1f);
		}
		
		renderer.material.SetColor( "_MyLightColor0", col );
		renderer.material.SetColor( "_MyLightColor1", col );
	}

	void OnCollisionEnter( Collision collision )
	{
		// Attacks repeat every half second while touching the chosen target.
		if( current_decision == ATTACK_ACTION && collision.collider == ((AttackAction)actions[ATTACK_ACTION]).getTarget() )
		{
			InvokeRepeating("attackTarget", .0f, .5f);
		}
	}

	void OnCollisionExit( Collision collision )
	{
		if( current_decision == ATTACK_ACTION && collision.collider == ((AttackAction)actions[ATTACK_ACTION]).getTarget() )
		{
			// Only the attack stops; the need, age and decision timers go on.
			CancelInvoke("attackTarget");
		}
	}

	public void toggleNeuralNetworkType()
	{
		is_stupid = !is_stupid;
	}

	public bool useUnTrainedNetwork()
	{
		return is_stupid;
	}

	private void attackTarget()
	{
		Collider target = ((AttackAction)actions[ATTACK_ACTION]).getTarget();

		if( target != null )
		{
			// The target must have an applyDamage receiver or SendMessage logs an error; the
			// energy message is optional.
			target.SendMessage("applyDamage", 0.1f);
			target.SendMessage("reduceFighingEnergy", 0.15f, SendMessageOptions.DontRequireReceiver);
			// The attacker loses twice the fighting energy it takes from the target.
			reduceFighingEnergy(0.3f);
		}
	}

	private void reduceFighingEnergy(float amount)
	{
		animal_desc.fighting_energy -= amount;
		if(animal_desc.fighting_energy < 0)
		{
			animal_desc.fighting_energy = 0;
		}
	}

	public Collider[] getCloseBoids()
	{
		return closeBoids;
	}
	
	public void addCloseWaypoint(int id, GameObject cl)
	{
		// Hashtable.Add throws on a duplicate id, so callers must not add the same waypoint twice.
		closeWaypoints.Add(id, cl);
		
		justCreateWP = false;
	}
	
	public void removeCloseWaypoint(int id)
	{
		closeWaypoints.Remove(id);
	}
	
	public Hashtable getCloseWaypoints()
	{
		return closeWaypoints;
	}

	/**
	 * This method updates the animals level of hunger over time.
	 * If the animal is currently eating then the hunger will reduce.
	 */
	private void gettingHungry() 
	{
		if(isEating)
		{
			// Eating lowers hunger ten times faster than it rises: with a metabolic rate of 1,
			// -0.1 against +0.01 every 2 s.
			animal_desc.hunger -= 0.1f * animal_desc.genome.food_metabolic_rate;
			if(animal_desc.hunger < 0)
			{
				animal_desc.hunger = 0;
			}
		}
		else
		{
			animal_desc.hunger += 0.01f * animal_desc.genome.food_metabolic_rate;
			// Hunger caps at 1, and each tick spent at the cap costs 0.025 health.
			if(animal_desc.hunger > 1) 
			{
				applyDamage(0.025f);
				animal_desc.hunger = 1;
			}
		}
	}

	/**
	 * This method updates the animals level of thirst over time.
	 * If the animal is currently drinking then the thirst will reduce.
	 */
	private void gettingThirsty() 
	{
		if(isDrinking)
		{
			animal_desc.thirst -= 0.1f * animal_desc.genome.water_metabolic_rate;
			if(animal_desc.thirst < 0)
			{
				animal_desc.thirst = 0;
			}
		}
		else
		{
			// Same rule as hunger: with a rate of 1 thirst goes from 0 to 1 in 100 ticks, 200
			// seconds.
			animal_desc.thirst += 0.01f * animal_desc.genome.water_metabolic_rate;
			if(animal_desc.thirst > 1) 
			{
				applyDamage(0.025f);
				animal_desc.thirst = 1;
			}
		}
	}

	/**
	 * This method increases the animal's age over time. After a certain 
	 * age then the likihood of death increases. The physical size of hte
	 * animal is increased for a certain time until the animal is fully grown.
	 */
	private void increaseAge()
	{
		// Age rises 0.5 every 2 s, so the animal reaches 100 and dies after about 400 s.
		animal_desc.age += 0.5f;

		if(animal_desc.age >= Animal.MAX_AGE)
		{
			kill();
		}
		else if(animal_desc.age > 90.0f)
		{
			// Past 90 there is a 25 percent chance of death each tick.
			if(Random.value > .75f)
			{
				kill();
			}
		} 
		else if(animal_desc.age > Animal.MATURITY)
		{
        	renderer.material.mainTexture = (Texture2D)Resources.Load(
				"Textures/fur1",typeof(Texture2D));
			
			gameObject.transform.localScale = new Vector3(0.75f,0.75f,0.75f);
		}
		else
		{
			// Linear growth while young: age 6.25 gives 0.25 + 0.25 = 0.5.
			float scale = animal_desc.age/Animal.MATURITY * 0.5f;
			scale += 0.25f;
			
			gameObject.transform.localScale = new Vector3(scale,scale,scale);

		}
	}

	/**
	 * This method increases the animal's desire to mate over time. 
	 */
	private void increaseLust()
	{
		animal_desc.lust += 0.1f;
		if(animal_desc.lust > 1)
		{
			animal_desc.lust = 1f;
		}
	}

	/**
	 * This method increases the animal's readyness to fight over time. The more
	 * fighting the animal is in then after a minute the fight option will be 
	 * less likely to be chosen.
	 */
	private void increaseFightingEnergy()
	{
		animal_desc.fighting_energy += 0.1f;
		if(animal_desc.fighting_energy > 1)
		{
			animal_desc.fighting_energy = 1f;
		}
	}

	/**
	 * this method reduces the animal's health by a certain amount
	 * when encountering enemies. If the health is below 0 then
	 * the animal is killed.
	 */
	public void applyDamage(float damage_amount)
	{
		animal_desc.health -= damage_amount;
		
		// Health exactly 0 still lives; only a negative value kills.
		if(animal_desc.health < 0.0f)
		{
			kill();
		}
	}

	/**
	 * This method heals the animal over time, to a maximum of
	 * 1.
	 */
	private void heal()
	{
		animal_desc.health += 0.01f;
		if(animal_desc.health > Animal.MAX_HEALTH)
		{
			animal_desc.health = Animal.MAX_HEALTH;
		}
	}

	/**
	 * This method kills the animal by removing it from the game world.
	 */
	private void kill()
	{
		Instantiate(Resources.Load("Emitters/fluff", typeof(GameObject)), 
			this.transform.position + new Vector3(0, 0.2f, 0), 
			Quaternion.identity);
		
		// The object stays for 5 s after death, so it is moved far below the world and flagged
		// dead so other animals skip it.
		Destroy(gameObject, 5.0f);
		
		animal_desc.alive = false;
		
		transform.position = new Vector3(0, -1000, 0);
	}

	/**
	 * This method is used to determine the falloff rate of the named variable.
	 * The definition of falloff rate is for fear, aggressiveness and for libido:
	 * how fast the desire reduces. The falloff definition for both hunger and thirst is
	 * how fast the desire increases.
	 * @param current_value - The current value of the desire
	 * @param max_value - for hunger and thirst this is 1, for all others it is 100.
	 * @param rate - this is the factoer determining how fast the desire changes. Useful
	 * when you want a steep decline in a desire as the value increases.
	 */
	private float calculateFalloff(float current_value, float max_value, float rate)
	{
		// Inputs above max_value are clamped; negative inputs make Sqrt return NaN.
		if(current_value > max_value)
		{
			current_value = max_value;
		}
		
		// Curve of sqrt(x) - x on x = value/max, zero at both ends and peaking at x = 0.25.
		// Example with max 100, rate 20: value 25 gives (0.5 - 0.25) * 2 * 100 / 20 / 2.5 = 1.0.
		float desire_value = (Mathf.Sqrt(current_value/max_value) 
			- current_value/max_value) * 2 * max_value/rate / (2.0f + 0.5f);		
		
		return desire_value;
	}

	/**
	 * This method returns the vitality of the animal. This value is higher when
	 * the animal is younger and decreases as the animal becomes older.
	 * The vitality also takes into account the health of the animal. A lower health
	 * will reduce the fitness.
	 * The vitality level is then applied to all the other variables, so if the animal is dying then
	 * the animal won't want to have sex for example.
	 */
	private float getVitality()
	{
		// Age 25 gives the peak of 1.0; ages 0 and 100 give 0.
		float age_vitality = calculateFalloff(animal_desc.age, Animal.MAX_AGE, Animal.AGE_RATE);
		
		float effective_vitality = (age_vitality) * animal_desc.health;
		effective_vitality *= (1 - animal_desc.hunger*0.2f);
		effective_vitality *= (1 - animal_desc.thirst*0.2f);
		
		return effective_vitality;
	}

	/**
	 * This returns the current hunger the animal has. THe animal's 
	 * greediest is taken into account when calculating the 
	 * current hunger.
	 */
	private float getHungerLevel()
	{
		// Greed scales the network input, clamped to at most 1.
		float current_hunger = animal_desc.hunger * animal_desc.genome.greed;
		
		current_hunger = (current_hunger > 1) ? 1 : current_hunger;
		
		return current_hunger;
	}

	/**
	 * This returns the current thirst the animal has. THe animal's 
	 * greediest is taken into account when calculating the 
	 * current thirst.
	 */
	private float getThirstLevel()
	{
		float current_thirst = animal_desc.thirst * animal_desc.genome.greed;
		
		current_thirst = (current_thirst > 1) ? 1 : current_thirst;
		
		return current_thirst;
	}
	
	/**
	 * This method determines the distance to the nearest food source.
	 * @return nearest The value of the distance to the nearest food.
	 */
	private float getDistanceToFood()
	{
		// With no food sources nearest stays at 1000, so the input becomes 1.0; distances beyond
		// 1000 give values above 1.
		float minDist = -1.0f;
		float nearest = 1000.0f;

		foreach( Waypoint wp in WorldInfo.getFoodSources() )
		{
			float current_dist = Vector3.Distance(this.transform.position, 
					wp.transform.position);

			if(minDist < 0 || current_dist < minDist)
			{
				minDist = current_dist;
				nearest = current_dist;
			}
		}
		
		// Normalised by 1000, e.g. 250 units gives 0.25.
		return nearest/1000.0f;
	}

	/**
	 * This method determines the distance to the nearest water source. Equally
	 * if no water is found then the value is set to maximum (1000)
	 * @return nearest The value of the distance to the nearest water.
	 */
	private float getDistanceToWater()
	{
		float minDist = -1.0f;
		float nearest = 1000.0f;

		foreach( Waypoint wp in WorldInfo.getWaterSources() )
		{
			float current_dist = Vector3.Distance(this.transform.position, 
					wp.transform.position);

			if(minDist < 0 || current_dist < minDist)
			{
				minDist = current_dist;
				nearest = current_dist;
			}
		}
		
		// Same normalisation as food: no source gives 1.0.
		return nearest/1000.0f;
	}
	
	/**
	 * This method calculates the total fear the animal is experiencing due
	 * to the player coming near. It uses the distance between the player and the
	 * animal as well as the number of nearby predators and the herding instinct.
	 * If there is a greater number of closeby predators then the player's
	 * presence will raise the fear to a higher level than if there was no predators.
	 */
	private float getFear(int num_nearby_preds, int num_nearby_herd)
	{
		// Relies on dist_nearest_pred set by sortNearbyAnimals in the same assessWorld call.
		float player_dist	= Vector3.Distance(player.transform.position, transform.position);
		float fear_dist		= (animal_desc.sight_range - player_dist)/animal_desc.sight_range;

		// Grows as the player comes near and shrinks with herd size: at half the sight range with
		// 3 herd mates and dependence 1, 0.5/4 = 0.125; none beyond the sight range.
		float safety_in_numbers = Mathf.Clamp01(fear_dist/(num_nearby_herd + 1)
					* animal_desc.genome.herd_dependence);
		
		float pred_fear		= 0.0f;
		float pred_dist		= 0.0f;
		float player_factor	= 0.5f;

		if(num_nearby_preds > 0)
		{
			pred_dist	= (animal_desc.sight_range - dist_nearest_pred) 
					/ animal_desc.sight_range;
			// A predator at zero distance gives player_factor 1, which removes the player term;
			// with no predator the two terms weigh 0.5 each.
			player_factor = pred_dist*0.5f + 0.5f;
			
			pred_fear	= Mathf.Clamp01((pred_dist) * (num_nearby_preds)
					* (GeneticCode.MAX_VARIANCE-animal_desc.genome.courage)
					* (1f + player_factor));
		}
		
		// Uses vitality_level set earlier in the same assessWorld call; weight runs from 1 to 2 as
		// vitality falls.
		float distanceWeight = 1f + (1f - animal_desc.vitality_level);
		
		float fear_level = Mathf.Clamp01(
				(safety_in_numbers * (1 - player_factor)) 
				+ (pred_fear * player_factor * distanceWeight));
		
		return fear_level;
	}

	/**
	 * This method calculates the total aggressiveness the animal is experiencing due
	 * towards other animals. It uses the distance between the other animals and the
	 * animal as well as the number of nearby animals of the same sex and the lust of the animal.
	 * If there is a small number of closeby animals then the aggression will be lower.
	 */
	private float getAggression(float libido_level, float fear_level, int num_nearby_same_sex)
	{
		// Young animals are scaled down linearly until age 12.5.
		float age_factor = animal_desc.age < Animal.MATURITY ? animal_desc.age/Animal.MATURITY : 1;
		// Gender 0 is ten times as aggressive as the other.
		float gender_factor = (animal_desc.gender == 0) ? 1.0f : 0.1f;
		
		float same_distance	= 0.5f;
		
		if(num_nearby_same_sex > 0)
		{
			same_distance = ((animal_desc.sight_range - dist_nearest_same_sex) // relative distance
					/ (animal_desc.sight_range))
					* (num_nearby_same_sex + 1)*0.2f; // weight close animals greater
		}
		
		// Aggression rises with fear up to 0.5, then falls: fear 0.4 gives 1.4, fear 0.6 gives
		// 0.4.
		float fear_factor = (fear_level > .5f ? 1f-fear_level : 1f+fear_level);
		
		// The clamp covers only the first product; vitality and fighting energy are applied after
		// it.
		float aggression_level = Mathf.Clamp01(same_distance * libido_level 
				* fear_factor * age_factor * gender_factor 
				* animal_desc.genome.aggression) 
				* animal_desc.vitality_level * animal_desc.fighting_energy;
				
		return aggression_level;
	}

	/**
	 * This method calculates the total libido the animal is experiencing due
	 * sex with other animals. It uses the distance between the other animals and the
	 * animal as well as the number of nearby animals of the different sex. The age of the animal also
	 * has an effect, the animal is capable of reproduction at age 12. The libido of the animal is a
	 * limiting factor. Kids will not have much libido. This is then multiplied by a factor realting to the 
	 * animal's sex drive.
	 */
	private float getLibido(int num_nearby_mates)
	{
		// Past 12.5 the age is rescaled so that age 25.4 maps to about 25, the peak of the falloff
		// curve.
		float age_factor = (animal_desc.age < Animal.MATURITY) ? animal_desc.age/Animal.MATURITY : (animal_desc.age-11.5f)*1.8f;

		float age_libido = calculateFalloff(age_factor, Animal.MAX_AGE, Animal.AGE_RATE)*0.5f;

		float distance_libido = 0.0f;
		
		// Nearby mates raise libido only after age 12.5.
		if(animal_desc.age > Animal.MATURITY && num_nearby_mates > 0)
		{
			distance_libido = ((animal_desc.sight_range - dist_nearest_mate) // relative distance
					/ (animal_desc.sight_range)) 
					* (num_nearby_mates + 1)*0.1f; // weight close animals greater
		}
		
		float libido_level = Mathf.Clamp01((age_libido) + (distance_libido)) * animal_desc.lust;

		return libido_level;
	}

	/**
	 * This method is used to update the nearest opposite sex animal.
	 * If the animal is closer than all other opposite sex animals 
	 * (so far analysed) then it becomes the new current nearest.
	 */
	private void updateNearestMate(Collider animal)
	{
		float dist = Vector3.Distance(transform.position, animal.transform.position);
		// Uses <= so a later collider at the same distance replaces the earlier one.
		if(dist <= dist_nearest_mate)
		{
			nearest_mate = animal;
			dist_nearest_mate = dist;
		}
	}

	public Collider getNearestMate()
	{
		return nearest_mate;
	}

	/**
	 * This method is used to update the nearest same ses animal.
	 * If the animal is closer than all other same sex animals 
	 * (so far analysed) then it becomes the new current nearest.
	 */
	private void updateNearestSameSex(Collider animal)
	{
		float dist = Vector3.Distance(transform.position, animal.transform.position);
		if(dist <= dist_nearest_same_sex)
		{
			nearest_same_sex = animal;
			dist_nearest_same_sex = dist;
		}
	}

	/**
	 * This method is used to update the nearest predator.
	 * If the animal is closer than all other predators 
	 * (so far analysed) then it becomes the new current nearest.
	 */
	private void updateNearestPredator(Collider animal)
	{
		float dist = Vector3.Distance(transform.position, animal.transform.position);
		if(dist <= dist_nearest_pred)
		{
			nearest_predator = animal;
			dist_nearest_pred = dist;
		}
	}
	
	/**
	 * This method returns the closest target. This is either the nearest predator if
	 * it is closer than the nearest same sex animal, or otherwise the nearest same sex animal.
	 */
	public Collider getNearestEnemy()
	{
		// Both distances start at 10000 with no candidate, so with neither found this returns
		// null.
		if(dist_nearest_pred < dist_nearest_same_sex)
		{
			return nearest_predator;
		}
		else
		{
			return nearest_same_sex;
		}
	}
	
	/**
	 * This method iterates through all objects in the vicinity of the animals
	 * decision box. The distance of each object is calculated from itself to the animal.
	 * This list of objects is then sorted for each of the following criteria (dead
	 * animals are skipped):
	 * 	 nearest same sex 
	 *   nearest different sex 
	 *   nearest predator
	 */
	private int[] sortNearbyAnimals()
	{
		// Layer mask for physics layer 8 only.
		int layer = 1 << 8;
		
		Collider[] nearbyAnimals = Physics.OverlapSphere(transform.localPosition, animal_desc.sight_range, layer);
		
		int[] num_nearby_animals = new int[3];

		nearest_mate 			= null;
		// Sentinel larger than any sight range so the first candidate always wins.
		dist_nearest_mate 		= 10000.0f;
		nearest_same_sex 		= null;
		dist_nearest_same_sex 	= 10000.0f; 
		nearest_predator 		= null;
		dist_nearest_pred 		= 10000.0f;
			
		// for each animal in viscinity (Note all objects within vision actually) 
		foreach(Collider col in nearbyAnimals)
		{
			// The sphere also finds this animal's own collider.
			if(transform.gameObject != col.gameObject)
			{
				if(col.tag == "animal")
				{
					// Every collider tagged "animal" on this layer needs an AnimalController or
					// this throws.
					AnimalController other_controller 	= col.GetComponent<AnimalController>();
					Animal other_desc 	= other_controller.getAnimalDesc();
					
					if(!other_desc.alive)
					{
						continue;
						
					}
					
					if(other_desc.gender != animal_desc.gender)
					{
						updateNearestMate(col);
						num_nearby_animals[NEARBY_MATES]++;
					}
					else
					{
						updateNearestSameSex(col);
						num_nearby_animals[NEARBY_SAMESEX]++;
					}
				}
				else if(col.tag == "hunter")
				{
					updateNearestPredator(col);
					num_nearby_animals[NEARBY_PREDATORS]++;
				}
			}	
		}
		
		return num_nearby_animals;
	}
	
	/**
	 * This method is used to analyse the current state of the world to the animal.
	 * It updates the fear_level, the libido_level and the vitality_level.
	 * The neural network then uses these three variables to determine its next action.
	 */
	private float[] assessWorld()
	{
		// Order must match the trained network's inputs.
		float[] next_decision_params = new float[VITALITY_INDEX + LIBIDO_INDEX + 1];
		
		int[] nearby_animals = sortNearbyAnimals();
		
		// Vitality first, then libido, then fear, then aggression: each later step reads values
		// written by the earlier ones.
		animal_desc.vitality_level = getVitality();
		
		animal_desc.libido_level = getLibido(nearby_animals[NEARBY_MATES]); 
		
		animal_desc.fear_level = getFear(nearby_animals[NEARBY_PREDATORS], 
				nearby_animals[NEARBY_MATES] + nearby_animals[NEARBY_SAMESEX]);
		
		animal_desc.aggression_level = getAggression(animal_desc.libido_level, 
				animal_desc.fear_level,
				nearby_animals[NEARBY_SAMESEX]);
		
		next_decision_params[VITALITY_INDEX] 	= animal_desc.vitality_level;
		next_decision_params[HUNGER_INDEX] 		= getHungerLevel();
		next_decision_params[DIST_FOOD_INDEX] 	= getDistanceToFood();
		next_decision_params[THIRST_INDEX] 		= getThirstLevel();
		next_decision_params[DIST_WATER_INDEX] 	= getDistanceToWater();
		next_decision_params[FEAR_INDEX] 		= animal_desc.fear_level;
		next_decision_params[AGRESSION_INDEX] 	= animal_desc.aggression_level;
		next_decision_params[LIBIDO_INDEX] 		= animal_desc.libido_level;
		
		return next_decision_params;
	}

	/**
	 * Each set period the neural network inputs are calculated and the network is
	 * asked to calculate the next action the animal should take. If the next decision
	 * is not the same as the animal is currently doing then it prepares to switch states.
	 */
	private void makeDecision()
	{
		float[] next_decision_params = assessWorld();
		
		float[] outputs;
		if( is_stupid )
		{
			outputs = stupid_network.evaluate( next_decision_params );
		}
		else
		{
			outputs = network.evaluate( next_decision_params ); // outputs are: Herd ; Eat ; Drink ; Flee ; Attack ; Mate ; Explore
		}

		int prev_decision = current_decision;
		// The trained network defuzzes both networks' outputs.
		current_decision = network.defuzzNetworkOutput( outputs );		

		// prepare runs only when the action changes, so a repeated choice keeps the action's
		// current state. A change ends any attack; a new one hits only on a new contact.
		if( current_decision != prev_decision )
		{
			CancelInvoke("attackTarget");
			actions[current_decision].prepare();
		}
	}
	
	private void OnMouseDown()
	{
		Debug.Log("Age: " + animal_desc.age);
		Debug.Log("Health: " + animal_desc.health);
		
		Debug.Log("Vitality:" + animal_desc.vitality_level);
		Debug.Log("Hunger:" + getHungerLevel());
		Debug.Log("Dist to food:" + getDistanceToFood());
		Debug.Log("Thirst:" + getThirstLevel());
		Debug.Log("Dist to water:" + getDistanceToWater());
		Debug.Log("Fear:" + animal_desc.fear_level);
		Debug.Log("Aggression:" + animal_desc.aggression_level);
		Debug.Log("Libido:" + animal_desc.libido_level);
		Debug.Log("nearest_same:" + nearest_same_sex);
		Debug.Log("nearest_mate:" + nearest_mate);
	}
}
