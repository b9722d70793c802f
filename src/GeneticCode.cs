/*
    This file contains all the Classes relating to Genes.
    A genetic code describes a species: They are all the same if they just came from the same genetic code.
    A species is distinct from an individual Animal
*/

using System;

/// <summary>
/// Set of heritable traits. A fresh genome has every trait between 1.0 and 1.2; children copy each
/// trait from one parent or mutate it.
/// </summary>
public class GeneticCode
{
    // CONSTANTS
    private const float MUTATION_CHANCE = 0.05f;


    // STATIC DEFINITIONS
    public static Random rand = new Random();
    // Prevent complete change of species
    public static float MAX_VARIANCE = 2.0f;


    // FIELDS
    public float greed;
    public float courage;
    public float herd_dependence;
    public float timid;
    public float aggression;
    public float food_metabolic_rate;
    public float water_metabolic_rate;
    public float eye_strength;

    // CONSTRUCTORS

    public GeneticCode()
    {

        greed = getInitialValue(0.2f, 1f);
        courage = getInitialValue(0.2f, 1f);
        herd_dependence = getInitialValue(0.2f, 1f);
        timid = getInitialValue(0.2f, 1f);
        aggression = getInitialValue(0.2f, 1f);
        food_metabolic_rate = getInitialValue(0.2f, 1f);
        water_metabolic_rate = getInitialValue(0.2f, 1f);
        eye_strength = getInitialValue(0.2f, 1f);

    }

    public GeneticCode(GeneticCode mother, GeneticCode father)
    {
        // Determine traits of the offspring,
        // taking 50/50 values from the parents,
        // as well as potentially creating a new mutated value
        greed = chooseValue(mother.greed, father.greed);
        courage = chooseValue(mother.courage, father.courage);
        herd_dependence = chooseValue(mother.herd_dependence, father.herd_dependence);
        timid = chooseValue(mother.timid, father.timid);
        aggression = chooseValue(mother.aggression, father.aggression);
        food_metabolic_rate = chooseValue(mother.food_metabolic_rate, father.food_metabolic_rate);
        water_metabolic_rate = chooseValue(mother.water_metabolic_rate, father.water_metabolic_rate);
        eye_strength = chooseValue(mother.eye_strength, father.eye_strength);

    }

    // INSTANCE METHODS

    public float getInitialValue(float range_value, float offset)
    {
        // The value lies in [offset, offset + range_value); for (0.2, 1) that is 1.0 to 1.2. Note
        // that the argument order is range first, then offset.
        float initial_value = (float)(rand.NextDouble() * range_value) + offset;

        return initial_value;
    }

    private float chooseValue(float mother, float father)
    {
        // Check whether to mutate
        if (rand.NextDouble() < GeneticCode.MUTATION_CHANCE)
        {
            // A mutated trait lies anywhere in [0, 2), independent of both parents, so it can fall
            // well below the founders' 1.0 to 1.2 range.
            return (float)rand.NextDouble() * GeneticCode.MAX_VARIANCE;
        }
        // Else choose 50/50
        int value = rand.Next(0, 2);
        if (value == 1)
        {
            return father;
        }
        return mother;
    }
    // Temporarily used to easily see stats after creation
    public void print()
    {
        System.Console.Write("Greed:   {0} ", greed);
        System.Console.Write("Courage: {0} ", courage);
        System.Console.Write("indepen: {0} ", herd_dependence);
        System.Console.Write("timid:   {0} ", timid);
        System.Console.WriteLine("aggress: {0}", aggression);
    }
}
