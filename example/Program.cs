// The host's part of starting Heckabomb (what the Unity player and the "prestartup" and "Startup" scene files do): build those scenes' objects and step the engine loop until the game asks for a menu scene.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	const float StepTime = 1f / 60f;
	const int MaxSteps = 90 * 60;

	static int Main()
	{
		string reached = null;
		UnityHost.MissingScene += name => reached = name;
		UnityHost.RegisterScene("prestartup", BuildPrestartup);
		UnityHost.RegisterScene("Startup", BuildStartup);
		UnityHost.LoadScene("prestartup");
		// frames are paced in real time, so the game's network timeouts (Time.deltaTime based) match the real requests
		Stopwatch clock = Stopwatch.StartNew();
		for (int step = 1; step <= MaxSteps; step++)
		{
			UnityHost.Step(StepTime);
			if (reached != null)
			{
				Console.WriteLine("Boot reached the scene \"" + reached + "\" after " + step + " frames");
				return 0;
			}
			if (UnityHost.quitRequested)
			{
				Console.WriteLine("The game quit before reaching a menu");
				return 1;
			}
			int wait = (int)(step * StepTime * 1000f - clock.ElapsedMilliseconds);
			if (wait > 0)
			{
				Thread.Sleep(wait);
			}
		}
		Console.WriteLine("Boot did not reach a menu within " + MaxSteps + " frames");
		return 1;
	}

	static void BuildPrestartup()
	{
		new GameObject("PreStartup").AddComponent<PreStartup>();
	}

	static void BuildStartup()
	{
		GameObject precacheWave = UnityHost.CreatePrefab("PrecacheWave");
		precacheWave.AddComponent<Wave>().spawners = new GameObject[0];
		new GameObject("Startup").AddComponent<Startup>().precacheWave = precacheWave;
		new GameObject("Steam").AddComponent<SteamKit>();
		new GameObject("ProgressBar");
		new GameObject("TeaseText").AddComponent<TextMesh>();
	}
}
