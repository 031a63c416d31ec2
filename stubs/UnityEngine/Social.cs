// Stand-in for UnityEngine.Social (Unity engine): there is no platform social service, so its UI calls do nothing.
namespace UnityEngine
{
	public static class Social
	{
		public static void ShowAchievementsUI() { }
	}
}
