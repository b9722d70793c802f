/*
 * Tests the network, file and genetics code without a scene. A hand-weighted network checks
 * evaluation and the choice of the largest output. A fresh network is trained on the animal
 * training file, and the shipped parameter file is probed with random inputs. Saving and loading
 * are checked under a comma-decimal culture, training-file parsing on good and bad files, and
 * GeneticCode children against their parents.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xunit;

// The library jobs: the neural network, its parameter and training files, and genetics.
public class NetworkTests
{
	/// <summary>
	/// In these weights, hidden = sigmoid(x0 − x1 + 0.5), output0 = sigmoid(2h − 1) and output1 =
	/// sigmoid(−2h + 1).
	/// </summary>
	private static NeuralNetwork buildGiven()
	{
		// 2 inputs, one hidden neuron, 2 outputs; each neuron's bias is its last weight.
		NeuralNetworkParams p = new NeuralNetworkParams();
		p.num_inputs = 2;
		p.num_outputs = 2;
		p.hidden_sizes = new int[] { 1 };
		p.layer_weights = new float[][] { new float[] { 1f, -1f, 0.5f }, new float[] { 2f, -1f, -2f, 1f } };
		NeuralNetwork network = new NeuralNetwork();
		network.buildNetwork(p);
		return network;
	}

	private static float sigmoid(double x)
	{
		return (float)(1.0 / (1.0 + Math.Exp(-x)));
	}

	[Fact]
	public void evaluatesGivenWeightsAndDefuzzesToLargestOutput()
	{
		NeuralNetwork network = buildGiven();
		float[] outputs = network.evaluate(new float[] { 1f, 0.5f });
		// For inputs 1 and 0.5, hidden = sigmoid(1) ≈ 0.731, giving outputs of about 0.613 and
		// 0.387, so the largest output is 0.
		float hidden = sigmoid(1 * 1 - 1 * 0.5 + 0.5);
		Assert.Equal(sigmoid(2 * hidden - 1), outputs[0], 5);
		Assert.Equal(sigmoid(-2 * hidden + 1), outputs[1], 5);
		Assert.Equal(0, network.defuzzNetworkOutput(outputs));
		// For −3 and 3, hidden = sigmoid(−5.5) ≈ 0.004, giving outputs of about 0.27 and 0.73, so
		// the action is 1.
		Assert.Equal(1, network.decideAction(new float[] { -3f, 3f }));
		// An input of the wrong length yields null rather than an exception.
		Assert.Null(network.evaluate(new float[] { 1f }));
	}

	/// <summary>
	/// Sum of squared differences over every sample and every output.
	/// </summary>
	private static float error(NeuralNetwork network, TrainingData data)
	{
		float sum = 0;
		for( int i = 0 ; i < data.inputs.Length ; i++ )
		{
			float[] outputs = network.evaluate(data.inputs[i]);
			for( int j = 0 ; j < outputs.Length ; j++ )
			{
				sum += (outputs[j] - data.outputs[i][j]) * (outputs[j] - data.outputs[i][j]);
			}
		}
		return sum;
	}

	// The training set that the shipped network was made from: a fresh network learns its decisions.
	[Fact]
	public void trainsOnTheAnimalTrainingSet()
	{
		TrainingData data = TrainingSet.trainingSetFromFile("data/animal_training.txt");
		NeuralNetworkParams p = new NeuralNetworkParams();
		// One input for each index up to LIBIDO_INDEX, seven outputs, and one hidden layer of 10.
		p.num_inputs = AnimalController.LIBIDO_INDEX + 1;
		p.num_outputs = 7;
		p.hidden_sizes = new int[] { 10 };
		NeuralNetwork network = new NeuralNetwork(0.3f);
		network.buildNetwork(p);

		float before = error(network, data);
		// Training with a count of 4000 must cut the error at least tenfold.
		network.trainNetwork(data, 4000);
		Assert.True(error(network, data) < before / 10);

		int right = 0;
		for( int i = 0 ; i < data.inputs.Length ; i++ )
		{
			// A sample counts as right when the chosen action is the index of the 1 in its target.
			// A target without a 1 gives −1 and counts as wrong.
			if( network.decideAction(data.inputs[i]) == Array.IndexOf(data.outputs[i], 1f) )
			{
				right++;
			}
		}
		// Integer arithmetic: with 200 samples, at least 190 must be right.
		Assert.True(right >= data.inputs.Length * 95 / 100, right + " of " + data.inputs.Length);
	}

	// An animal that knows no food source (distance 1) must never choose to eat, nor to drink
	// with no water source known: the actions would have nowhere to go.
	[Fact]
	public void shippedNetworkNeverSeeksAnUnknownSource()
	{
		NeuralNetwork network = new NeuralNetwork();
		network.buildNetwork(NetworkParams.loadParamsFile("./Assets/Scripts/NeuralNetwork/Trained_Networks/Animal_NeuralNetwork.ann"));
		// Seed 1 makes the 5000 random input sets the same on every run.
		Random random = new Random(1);
		for( int i = 0 ; i < 5000 ; i++ )
		{
			float[] inputs = new float[AnimalController.LIBIDO_INDEX + 1];
			for( int j = 0 ; j < inputs.Length ; j++ )
			{
				inputs[j] = (float)random.NextDouble();
			}
			// Even samples mark food unknown and odd ones water. The asserts treat action 1 as
			// eating and action 2 as drinking.
			int unknown = i % 2 == 0 ? AnimalController.DIST_FOOD_INDEX : AnimalController.DIST_WATER_INDEX;
			inputs[unknown] = 1.0f;
			int action = network.decideAction(inputs);
			// The failure message lists the inputs that broke the rule.
			Assert.True(action != 1 || unknown != AnimalController.DIST_FOOD_INDEX, string.Join(",", inputs));
			Assert.True(action != 2 || unknown != AnimalController.DIST_WATER_INDEX, string.Join(",", inputs));
		}
	}

	// Saved where the decimal separator is a comma, and with no newline after the last layer.
	[Fact]
	public void savedNetworkLoadsAndAnswersTheSame()
	{
		NeuralNetwork network = buildGiven();
		string file = Path.GetTempFileName();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Saving and loading both run under German culture, so the file holds comma decimals. The
		// culture is restored before the checks.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		network.saveNetworkToFile(file);
		// Strips the trailing newline, so the loader must accept a last layer without one.
		File.WriteAllText(file, File.ReadAllText(file).TrimEnd('\n'));
		NeuralNetworkParams p = NetworkParams.loadParamsFile(file);
		CultureInfo.CurrentCulture = culture;
		File.Delete(file);
		Assert.Equal(new int[] { 1 }, p.hidden_sizes);

		NeuralNetwork loaded = new NeuralNetwork();
		loaded.buildNetwork(p);
		float[] input = { 0.3f, -0.7f };
		// The first result is cloned, so the expected values are a separate copy.
		Assert.Equal((float[])network.evaluate(input).Clone(), loaded.evaluate(input));
	}

	[Fact]
	public void badTrainingFilesThrow()
	{
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "a,b,c\n1,2,3\n");
		// Assert.Throws demands exactly Exception. A header with no semicolon between inputs and
		// outputs fails, and so does a row shorter than its header.
		Assert.Throws<Exception>(() => TrainingSet.trainingSetFromFile(file));
		File.WriteAllText(file, "a,b;c\n1,2,3\n1,2\n");
		Assert.Throws<Exception>(() => TrainingSet.trainingSetFromFile(file));
		File.Delete(file);
	}

	[Fact]
	public void trainingFileKeepsALastLineWithoutNewline()
	{
		string file = Path.GetTempFileName();
		// Header a,b;c means two inputs and one output. The second row ends without a newline, yet
		// it must still be read.
		File.WriteAllText(file, "a,b;c\n1,2,3\n4,5,6");
		TrainingData data = TrainingSet.trainingSetFromFile(file);
		File.Delete(file);
		Assert.Equal(2, data.inputs.Length);
		Assert.Equal(new float[] { 6f }, data.outputs[1]);
	}

	[Fact]
	public void childTraitsComeFromAParentOrAMutation()
	{
		GeneticCode mother = new GeneticCode();
		GeneticCode father = new GeneticCode();
		FieldInfo[] traits = typeof(GeneticCode).GetFields(BindingFlags.Public | BindingFlags.Instance);
		foreach( FieldInfo trait in traits )
		{
			trait.SetValue(mother, 5f);
			trait.SetValue(father, 7f);
		}
		// Fifty children from parents at 5 and 7. Each trait must be either parent's value or a
		// mutation in [0, MAX_VARIANCE).
		for( int i = 0 ; i < 50 ; i++ )
		{
			GeneticCode child = new GeneticCode(mother, father);
			foreach( FieldInfo trait in traits )
			{
				float value = (float)trait.GetValue(child);
				Assert.True(value == 5f || value == 7f || (value >= 0 && value < GeneticCode.MAX_VARIANCE));
			}
		}
		// A baby made from two default descriptions starts alive at age 1.
		Animal baby = new Animal(new Animal(), new Animal());
		Assert.Equal(1f, baby.age);
		Assert.True(baby.alive);
	}
}
