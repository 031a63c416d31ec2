// Stand-in for UnityEngine.Screen (Unity engine): the window size the host sets (UnityHost.screenWidth/Height) and the cursor lock.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return UnityHost.screenWidth; } }
		public static int height { get { return UnityHost.screenHeight; } }
		public static bool lockCursor { get; set; }
	}
}
