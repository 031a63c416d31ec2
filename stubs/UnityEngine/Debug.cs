// Stand-in for UnityEngine.Debug (Unity engine): log lines go to the console; gizmo lines draw nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// a release player, not the editor or a development build
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message) { Console.WriteLine(message); }
		internal static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
