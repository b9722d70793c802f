using UnityEngine;
using System ;
using System.Collections.Generic ;

//The container of neurons
public class NeuralNetwork
{

	//Layers that come with weights generated at random
	private class NeuronLayer
	{
		private int weights_per_neuron ;
		private float[] weights ;
		
		private float[] layer_neuron_cache ;
		private float[] layer_error_cache ;

		private float sigmoid_slope ;


		//Constructor
		public NeuronLayer( int num_inputs, int num_neurons )
		{
			// The extra weight per neuron is the bias, stored last in each neuron's block.
			weights_per_neuron = num_inputs + 1;

		   	// Weights are flat, in neuron-major order: neuron n owns indices n*weights_per_neuron
		   	// to n*weights_per_neuron + num_inputs.
		   	weights = new float[ num_neurons * weights_per_neuron ];
			layer_neuron_cache = new float[ num_neurons ] ;
			layer_error_cache = new float[ num_neurons ] ;

			sigmoid_slope = 1.0f ;
		}

		private float transfer(float state)
		{
		    return 1.0f / ( 1.0f + (float)Math.Exp(-state * sigmoid_slope) );
		}

		public void setWeights(float[] new_weights)
		{
			if( new_weights.Length != weights.Length )
			{
				throw new System.Exception("Invalid weight count for a network layer.");
			}
			weights = (float[])new_weights.Clone() ;
		}

		public void adjustNeuronWeights(int neuron_id, float error, float rate, float[] input_cache)
		{
			int weight_index = neuron_id * weights_per_neuron ;
			float partial_error = rate * error ;
			float weight_error = 0.0f ;

			// The loop covers the input weights only; the bias weight after it sees a constant
			// input of 1.
			for( int i = 0 ; i < weights_per_neuron - 1 ; i++ )
			{
				weight_error = partial_error * input_cache[i] ;
				weights[ weight_index ] += weight_error ;

				weight_index++ ;
			}

			// The error is stored so the layer below can read it during backpropagation, which
			// requires this layer to be adjusted first.
			weights[ weight_index ] += partial_error ;
			
			layer_error_cache[neuron_id] = error;
		}

		public float[] evaluate(float[] inputs)
		{
			int weight_index = 0 ;
			for( int neuron_index = 0 ; neuron_index < layer_neuron_cache.Length ; neuron_index++ )
			{
				float neuron_state = 0.0f ;
				for( int i = 0 ; i < inputs.Length ; i++ )
				{
					neuron_state += inputs[i] * weights[ weight_index++ ] ;
				}

				neuron_state += weights[ weight_index++ ] ;
				
				layer_neuron_cache[neuron_index] = transfer(neuron_state) ;
			}
			
			// Returns the cache itself, not a copy, so the next evaluate overwrites arrays that
			// callers still hold.
			return layer_neuron_cache ;
		}
		//Accessors
		public float[] getNeuronCache()
		{
			return layer_neuron_cache ;
		}

		public float getNeuronError(int neuron_id)
		{
			return layer_error_cache[neuron_id] ;
		}

		//Debugging values
		public float getIncomingWeight(int neuron_id, int weight_id)
		{
			int weight_index = neuron_id * weights_per_neuron + weight_id ;
			return weights[ weight_index ];
		}

		public float[] getWeightValues()
		{
			return (float[])weights.Clone() ;
		}

		public int getLayerWeightCount()
		{
			return weights.Length ;
		}

		public int getLayerNeuronCount()
		{
			return layer_neuron_cache.Length ;
		}
	}


	private int num_inputs ;

	//Container for all the layers
	private List<NeuronLayer> layers ;

	private float learning_rate ;

	//One generator for every network: generators made back to back would share a time seed
	private static System.Random random = new System.Random() ;


	//Constructors
	public NeuralNetwork()
	{
		layers = new List<NeuronLayer>() ;
		learning_rate = 0.3f ;
	}

	public NeuralNetwork( float rate )
	{
		layers = new List<NeuronLayer>() ;
		learning_rate = rate;
	}

	//Calculate weights at the beginning just before the first simulation
	private float[] generateFloatArray(int length)
	{
		float[] generated_values = new float[ length ] ;
		// Values lie in [0,1), so all initial weights are non-negative.
		for( int i = 0 ; i < length ; i++ ) 
		{
			generated_values[i] = (float)random.NextDouble() ;
		}
				
		return generated_values ;
	}


	public void buildNetwork(NeuralNetworkParams network_params)
	{
		this.num_inputs = network_params.num_inputs ;

		// Tracks the input count of the next layer, for example 4 inputs with hidden sizes {6}
		// give layers of 4 to 6 and 6 to outputs.
		int num_inputs = this.num_inputs ;
		//Set up layers to accord each other in the way that the input value matches the first while the output value matches the last in the parameter container
		if( network_params.hidden_sizes != null )
		{
			foreach(int hidden_size in network_params.hidden_sizes)
			{
				layers.Add( new NeuronLayer( num_inputs, hidden_size ) ) ;
				num_inputs = hidden_size ;
			}
		}
		
		layers.Add( new NeuronLayer( num_inputs, network_params.num_outputs ) ) ;

		//Use the given layer weights, or generate random ones
		if( network_params.layer_weights != null )
		{
			// Assumes no more weight arrays than layers; extra arrays would index past the list.
			for( int i = 0 ; i < network_params.layer_weights.Length ; i++ )
			{
				layers[i].setWeights( network_params.layer_weights[i] ) ;
			}
		}else
		{
			for( int i = 0 ; i < layers.Count ; i++ )
			{
				layers[i].setWeights( generateFloatArray( layers[i].getLayerWeightCount() ) ) ;
			}
		}
	}


	public float[][] getNetworkWeights()
	{
		float[][] weightVals = new float[layers.Count][] ;
		for( int i = 0 ; i < layers.Count ; i++ )
		{
			weightVals[i] = layers[i].getWeightValues() ;
		}
		
		return weightVals ;
	}


	public float[] evaluate(float[] inputs)
	{
		if( inputs.Length != num_inputs )
		{
			// A wrong input size returns null, which decideAction then passes on and fails with.
			return null ;
		}
		
		float[] values = inputs ;
		foreach( NeuronLayer current_layer in layers )
		{
			//Feedforward
			values = current_layer.evaluate(values) ; 
		}
		
		return values ;
	}

	//Output defuzzification for the action outputs
	public int defuzzNetworkOutput( float[] network_result )
	{
		int highest_ind = 0 ;

		//Find and return the strongest action
		for( int i = 0 ; i < network_result.Length ; i ++ )
		{
			// Ties keep the first index, and an empty result returns 0.
			if( network_result[i] > network_result[highest_ind] )
			{
				highest_ind = i ;
			}
		}
		return highest_ind ;
	}

	//Return the index of the chosen action
	public int decideAction(float[] inputs)
	{
		float[] eval_result = evaluate(inputs) ;
		int action = defuzzNetworkOutput( eval_result );
		return action ;
	}



	public void backPropogate(float[] network_input, float[] desired_output)
	{
		// With a single layer no training happens at all.
		if( layers.Count < 2 )
		{
			return ;
		}
		
		//Back propagation error to the input layer
		int curr_layer_index = layers.Count - 1;
		// Uses the activations cached by the latest evaluate, so evaluate must run on the same
		// input just before.
		float[] neuron_values = layers[curr_layer_index].getNeuronCache();
		float[] lower_layer_values = layers[ curr_layer_index - 1 ].getNeuronCache();

		//Recursive penalisation of any error on the weights to strengthen the predictive power of the output layer
		//Last layer update
		for( int i = 0 ; i < neuron_values.Length ; i++ ) 
		{
			// The sigmoid derivative o*(1-o) times the output error; for example o=0.8 and target
			// 1 gives 0.8*0.2*0.2 = 0.032.
			float error = neuron_values[i] * ( 1.0f - neuron_values[i] ) * ( desired_output[i] - neuron_values[i] ) ;
			layers[curr_layer_index].adjustNeuronWeights( i, error, learning_rate, lower_layer_values ) ;
		}

		curr_layer_index-- ;

		while( curr_layer_index >= 0 )
		{
			neuron_values = layers[curr_layer_index].getNeuronCache() ;
			// The bottom layer learns from the raw network input rather than a cache.
			lower_layer_values = (curr_layer_index != 0) ? layers[ curr_layer_index - 1 ].getNeuronCache() : network_input ;

			NeuronLayer curr_layer = layers[ curr_layer_index + 1 ] ;
			int curr_layer_neurons = curr_layer.getLayerNeuronCount() ;

			//Higher layer updates
			for( int i = 0 ; i < neuron_values.Length ; i++ )
			{
				float higher_level_error = 0.0f ;
				for( int j = 0 ; j < curr_layer_neurons ; j++ )
				{
					// The layer above was already adjusted this pass by rate * error * this neuron's
					// value, which is taken off again to use the weight that the error came through.
					higher_level_error += ( curr_layer.getIncomingWeight( j, i) - learning_rate * curr_layer.getNeuronError( j ) * neuron_values[i] ) * curr_layer.getNeuronError( j ) ;
				}

				float error = neuron_values[i] * ( 1.0f - neuron_values[i] ) * higher_level_error ;
				layers[curr_layer_index].adjustNeuronWeights( i, error, learning_rate, lower_layer_values ) ;
			}
			
			curr_layer_index-- ;
		}
	}



	public void trainNetwork(TrainingData training_data, int iterations)
	{
		// Train on each input/output pair for the amount of provided iterations.
		for( int i = 0 ; i < iterations ; i++ )
		{
			for( int j = 0 ; j < training_data.inputs.Length ; j++ )
			{
				//get error
				evaluate( training_data.inputs[j] ) ;
				//Assess
				backPropogate( training_data.inputs[j], training_data.outputs[j] ) ;
			}
		}
	}




	public void saveNetworkToFile(string filename)
	{
		NeuralNetworkParams network_params = new NeuralNetworkParams() ;
		
		// Every layer but the last is hidden.
		int num_hidden_layers = layers.Count - 1 ;
		
		network_params.num_inputs = num_inputs ;
		network_params.hidden_sizes = new int[ num_hidden_layers ] ;
		network_params.layer_weights = new float[ layers.Count ][] ;
		
		// Save off hidden layers.
		int i = 0 ;
		for( ; i < num_hidden_layers ; i++ )
		{
			network_params.hidden_sizes[i] = layers[i].getLayerNeuronCount() ;
			network_params.layer_weights[i] = layers[i].getWeightValues() ;
		}
		network_params.num_outputs = layers[i].getLayerNeuronCount();
		network_params.layer_weights[i] = layers[i].getWeightValues() ;
		
		NetworkParams.saveParamsToFile( filename, network_params ) ;
	}


	//Error trackers for debugging
	public static void debugPrintFloatArray( string message, float[] layer_values )
	{
		Console.Write( message ) ;
		foreach( float val in layer_values )
		{
			Console.Write( val.ToString() + " " ) ;
		}
		Console.WriteLine() ;
	}

	public static void debugPrintFloatArrayUnity( string message, float[] layer_values )
	{
		string final_message = message ;
		foreach( float val in layer_values )
		{
			final_message += val.ToString() + " " ;
		}
		Debug.Log( final_message ) ;
	}

	public void debugPrintLayerWeights( int layerID )
	{
		if( layerID < layers.Count )
		{
			float[] layer_weights = layers[layerID].getWeightValues() ;
			string start_message = "Weights for layer " + layerID.ToString() + ": " ;
			debugPrintFloatArray( start_message, layer_weights ) ;
		} else
		{
			Console.WriteLine( "layerID invalid." ) ;
		}
	}
}
