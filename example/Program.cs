/*
 * Builds the scene, then answers each console line with the new status until input ends, saving
 * the prefs last.
 */
using System;
using UnityEngine;

static class Program
{
	static void Main ()
	{
		PlayerPrefs.path = "PlayerPrefs.txt";
		Scene.Build ();
		Console.WriteLine (Scene.Status ());
		string line;
		while ((line = Console.ReadLine ()) != null)
			Console.WriteLine (Scene.Run (line));
		// Unity saves the prefs on quit.
		PlayerPrefs.Save ();
	}
}
