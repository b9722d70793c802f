using System;
using UnityEngine;

/// <summary>
/// Runs the example's scene on the stand-in engine for the simulated seconds given on the command
/// line, clicking each live animal at a fixed interval so that it logs its state.
/// </summary>
public static class Program
{
	private const float CLICK_INTERVAL = 30.0f;

	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0]) : 180.0f;
		Scene.build();
		for( float t = 0 ; t < seconds ; t += CLICK_INTERVAL )
		{
			Engine.Run(Math.Min(CLICK_INTERVAL, seconds - t));
			foreach( GameObject animal in GameObject.FindGameObjectsWithTag("animal") )
			{
				Console.WriteLine("--- " + Time.time.ToString("F1") + " s: clicked " + animal.name + " ---");
				Engine.Click(animal);
			}
		}
	}
}
