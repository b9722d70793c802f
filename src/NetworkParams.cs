using System ;
using System.IO ;
using System.Globalization ;

//Parameters describing the shape and weights of the animal brain
public struct NeuralNetworkParams
{
	public int num_inputs ;
	public int num_outputs ;
	public int[] hidden_sizes ;
	public float[][] layer_weights ;
}

//Container for saving neural network parameters from progress
public static class NetworkParams
{
	private static string floatArrayToString(float[] float_array)
	{
		string write_line = string.Empty ;
		for( int i = 0 ; i < float_array.Length ; i++ )
		{
			// Floats are written in the invariant culture, in which NNFileUtils reads them back,
			// so that a decimal comma never meets the separator.
			write_line = write_line + float_array[i].ToString( CultureInfo.InvariantCulture ) ;
			if( i < float_array.Length - 1 )
            {
				write_line += ",";
			}
		}
		return write_line ;
	}

	//Serialising the data about network shape and weights to a file
	public static void saveParamsToFile(string filename, NeuralNetworkParams network_params)
	{
		using( StreamWriter wfile = new StreamWriter(filename, false) )
		{
			//header
			string file_header = network_params.num_inputs.ToString() + ",";
			// Each hidden size is followed by a comma, so the header reads
			// inputs,hidden...,outputs.
			for( int i = 0 ; i < network_params.hidden_sizes.Length ; i++ )
			{
				file_header += network_params.hidden_sizes[i] ;
				file_header += "," ;
			}
			file_header += network_params.num_outputs.ToString();
			wfile.WriteLine( file_header ) ;
			
			for( int i = 0 ; i < network_params.layer_weights.Length ; i++ ) 
			{
				string vals_for_layer = floatArrayToString( network_params.layer_weights[i] ) ;
				wfile.WriteLine( vals_for_layer ) ;
			}
			// Closing here is redundant with the using block but harmless.
			wfile.Close();
		}
	}

	//Parse the layer sizes from the header line
	private static int[] parseParamsHeader(string header_line)
	{
		string[] lengths = header_line.Split( new char[]{ ',' } ) ;
		if( lengths.Length < 2 )
		{
			throw new System.Exception("Invalid header in network parameter file.");
		}

		int[] param_lengths = new int[ lengths.Length ] ;
		for( int i = 0 ; i < lengths.Length ; i++ ) 
		{
			param_lengths[i] = int.Parse( lengths[i] ) ;
		}
		
		return param_lengths ;
	}

	//Reading from a file format that saves the brain layer structure
	public static NeuralNetworkParams loadParamsFile( string filename )
	{
		NeuralNetworkParams network_params = new NeuralNetworkParams();
		using( StreamReader rfile = new StreamReader(filename) )
		{
			string header_line = rfile.ReadLine() ;
			string all_lines = rfile.ReadToEnd() ;
			rfile.Close() ;
			
			// Need input size, each hidden layer size, and output size. 
			int[] param_headder = parseParamsHeader( header_line );
			
			// Load the network size params
			network_params.num_inputs = param_headder[0] ;
			network_params.num_outputs = param_headder[ param_headder.Length - 1 ] ;
			
			// Splitting on newline only leaves a carriage return on lines from files with Windows
			// line endings.
			string[] weight_lines = all_lines.Split( new char[] {'\n'} );
			
			int num_weight_layers = NNFileUtils.countLines( weight_lines ) ;
			network_params.layer_weights = new float[ num_weight_layers ][] ;
			
			// Read and save off each weight layer
			for( int i = 0 ; i < num_weight_layers ; i++ )
			{
				network_params.layer_weights[i] = NNFileUtils.floatArrayFromString( weight_lines[i], ',' ) ;
			}
			
			// Read and save off the hidden layer sizes for network initialization later 
			int num_hidden_layers = num_weight_layers - 1 ;
			network_params.hidden_sizes = new int[ num_hidden_layers ] ;
			for( int i = 0 ; i < num_hidden_layers ; i++ )
			{
				network_params.hidden_sizes[i] = param_headder[ i + 1 ] ;
			}
		}

		return network_params ;
	}
}
