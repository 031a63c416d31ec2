// Stand-in for UnityEngine.Behaviour and MonoBehaviour (Unity engine): the enabled switch, script messages, coroutines.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && go != null) UnityHost.Refresh(mb);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started, startQueued, registered;

		// true when Update and friends run: Awake done, enabled, active in the hierarchy of a scene
		internal bool Live { get { return onEnabled && !destroyed; } }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (destroyed || go == null || !go.activeInHierarchy || go.IsAsset)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return UnityHost.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = UnityHost.FindMessage(GetType(), methodName, false);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(m.Invoke(this, null) as IEnumerator);
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
