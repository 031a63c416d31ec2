// Stand-in for UnityEngine.Coroutine, WaitForSeconds and WaitForEndOfFrame (Unity engine).
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's, these classes do not derive from YieldInstruction.
	/// </summary>
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int waitFrame, eofPass;
		internal double waitUntil;
		internal bool done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }
}
