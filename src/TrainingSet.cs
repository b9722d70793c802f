/*
 * Reads a training file. A header line's two ';'-separated parts give the input and output widths
 * by their comma-token counts. Each later line is one comma-separated example, inputs first and
 * then outputs. The result is the pair of jagged arrays that NeuralNetwork.trainNetwork walks by
 * shared index.
 */
using System ;
using System.IO ;

//Container for training input/output pairs
public struct TrainingData
{
	public float[][] inputs ;
	public float[][] outputs ;
}

//Loads training data from file
public static class TrainingSet
{
	//Parse the input and output sizes from the header
	private static int[] parseFileHeader(string header_data)
	{
		string[] input_output_sizes = header_data.Split( new char[] {';'} ) ;
		if( input_output_sizes.Length != 2 )
		{
			throw new System.Exception("Invalid training meta data");
		}
		
		int[] io_sizes = new int[2] ;
		
		string[] input_tokens = input_output_sizes[0].Split( new char[] {','} ) ;
		// Only the number of tokens matters, not their text: a header "a,b,c;x" gives sizes 3 and
		// 1.
		io_sizes[0] = input_tokens.Length ;
		
		string[] output_tokens = input_output_sizes[1].Split( new char[] {','} ) ;
		io_sizes[1] = output_tokens.Length ;
		
		return io_sizes ;
	}


	//Create container from file
	public static TrainingData trainingSetFromFile(string filename)
	{
		TrainingData loaded_set = new TrainingData() ;
		
		using( StreamReader rfile = new StreamReader(filename) )
		{
			string header_info = rfile.ReadLine();
			string all_lines = rfile.ReadToEnd();
			rfile.Close();
			
			int[] io_sizes = parseFileHeader( header_info ) ;
			
			//Tokenise
			string[] training_data_lines = all_lines.Split( new char[] { '\n' } ) ;
			
			//Iteration
			int num_lines = NNFileUtils.countLines( training_data_lines ) ;
			
			loaded_set.inputs = new float[ num_lines ][] ;
			loaded_set.outputs = new float[ num_lines ][] ;
			
			//Fill in parseables
			int i = 0 ;
			for( ; i < num_lines ; i++ )
			{
				string[] all_tokens = training_data_lines[i].Split( new char[] { ',' } ) ;
				// With sizes 3 and 1, each line must split into exactly 4 tokens or loading
				// throws. The first 3 become the inputs and the last one the output. A blank
				// middle line always throws.
				if( all_tokens.Length != io_sizes[0] + io_sizes[1] ) 
				{
					throw new System.Exception("Invalid training data found");
				}
				loaded_set.inputs[i] = NNFileUtils.parseStringArray( all_tokens, 0, io_sizes[0] );
				loaded_set.outputs[i] = NNFileUtils.parseStringArray( all_tokens, io_sizes[0], io_sizes[1] ) ;
			}
		}
		return loaded_set ;
	}
}
