// Stand-in for UnityEngine.Application (Unity engine): level loading at the end of the frame, paths, platform, quit.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		Android = 11,
		LinuxPlayer = 13
	}

	public static class Application
	{
		public static void LoadLevel(string name) { UnityHost.RequestLoad(name, false); }
		public static void LoadLevelAdditive(string name) { UnityHost.RequestLoad(name, true); }
		public static string loadedLevelName { get { return UnityHost.loadedLevel; } }
		public static string persistentDataPath { get { return UnityHost.persistentDataPath; } }
		public static string dataPath { get { return UnityHost.dataPath; } }

		// a desktop player on the machine's system
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static void Quit()
		{
			PlayerPrefs.Save();
			UnityHost.quitRequested = true;
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
