// Stand-in for UnityEngine.Time (Unity engine): game time advanced by UnityHost.Step, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		static float delta, smoothUnscaled, smooth, fixedDelta = 0.02f, scale = 1f;
		static double levelStart, real;
		static int frames;
		internal static double exactTime;
		internal static bool inFixedStep;

		// inside FixedUpdate (and physics messages) deltaTime reads fixedDeltaTime, as in Unity
		public static float deltaTime { get { return inFixedStep ? fixedDelta : delta; } }
		public static float smoothDeltaTime { get { return smooth; } }
		public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }
		/// <summary>
		/// Advances only by the dt each Step is given, not by the wall clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)real; } }
		public static float timeSinceLevelLoad { get { return (float)(exactTime - levelStart); } }
		/// <summary>
		/// Stays 0.02 here, whereas Unity lets scripts set it.
		/// </summary>
		public static float fixedDeltaTime { get { return fixedDelta; } }
		internal static int frameCount { get { return frames; } }

		internal static void BeginFrame(float dt)
		{
			frames++;
			delta = dt * scale;
			real += dt;
			exactTime += delta;
			smoothUnscaled = frames == 1 ? dt : smoothUnscaled + (dt - smoothUnscaled) * 0.2f;
			smooth = smoothUnscaled * scale;
		}

		internal static void LevelLoaded() { levelStart = exactTime; }

		internal static void ResetAll()
		{
			delta = smoothUnscaled = smooth = 0f;
			fixedDelta = 0.02f;
			scale = 1f;
			levelStart = real = exactTime = 0;
			frames = 0;
			inFixedStep = false;
		}
	}
}
