using System ;
using System.Globalization ;

//Helper class for managing parameter and training files
public static class NNFileUtils
{
	//Parsing data containers
	public static float[] parseStringArray( string[] input, int start_index, int count )
	{
		float[] parsed = new float[count] ;
		for( int i = 0 ; i < count ; i++ )
		{
			// Parses as double and then narrows to float, in the invariant culture that the files
			// are written in.
			parsed[i] = (float)Double.Parse(input[ start_index + i ], CultureInfo.InvariantCulture) ;
		}
		return parsed ;
	}

	//Number of lines in a file body split on newlines; the empty piece after a final newline is no line
	public static int countLines( string[] lines )
	{
		return lines.Length - ( lines[ lines.Length - 1 ] == string.Empty ? 1 : 0 ) ;
	}

	//Parsing a single line of data into a local float array container
	public static float[] floatArrayFromString(string file_line, char splitter)
	{
		// An empty line or a trailing separator yields an empty token, which makes Double.Parse
		// throw.
		string[] substrings = file_line.Split( new char[] { splitter } ) ;
		float[] values_array = new float[ substrings.Length ] ;

		//Iteration through whatever was there
		for( int i = 0 ; i < substrings.Length ; i++ )
		{
			values_array[i] = (float)Double.Parse( substrings[i], CultureInfo.InvariantCulture ) ;
		}

		return values_array ;
	}
}
