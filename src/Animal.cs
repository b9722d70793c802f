/*
 * Holds one creature's changing state (age, sex, health, hunger, thirst and drives) together with
 * the GeneticCode it carries. Each constructor builds the genome first and only then calls
 * resetStartValues, because sight_range is read from genome.eye_strength. A random founder gets a
 * random age, while a child of two parents starts at age 1. One static Random serves every Animal.
 */
using System;

public class Animal
{
    // CONSTANTS
    public const int MALE_GENDER = 0;
    public const int FEMALE_GENDER = 1;
    public const float MAX_AGE = 100f;
    public const float MATURITY = 12.5f;
    public const float AGE_RATE = 20f;
    public const float BASE_LIBIDO = 0.5f;
    public const float MAX_HEALTH = 1.0f;
    public const float BASE_SIGHT_RANGE = 20f;

    // STATIC DEFINITIONS
    public static Random rand = new Random();


    // FIELDS
    public float age;
    public int gender;
    public float sight_range;
    public float health;
    public float hunger;
    public float thirst;
    public float vitality_level;
    public float fear_level;
    public float libido_level;
    public float aggression_level;

    public float lust;
    public float fighting_energy;
    public bool alive;

    public GeneticCode genome;


    // CONSTRUCTORS
    public Animal()
    {
        genome = new GeneticCode();
        resetStartValues();
        // NextDouble is in [0,1), so founders start between 0 and just under 33.3, a third of
        // MAX_AGE.
        age = (float)rand.NextDouble() * (MAX_AGE / 3);
    }

    public Animal(Animal mother, Animal father)
    {
        genome = new GeneticCode(mother.genome, father.genome);
        resetStartValues();
        age = 1.0f;

    }

    // INSTANCE METHODS
    private void resetStartValues()
    {
        gender = rand.Next(0, 2);
        health = Animal.MAX_HEALTH;
        hunger = 0f;
        thirst = 0f;
        sight_range = genome.eye_strength * Animal.BASE_SIGHT_RANGE;
        alive = true;
    }
    public void resetLust()
    {
        lust = 0.01f;
    }

    public void print()
    {
    }
}
