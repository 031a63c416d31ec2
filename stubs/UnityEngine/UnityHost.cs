// Stand-in for Unity's player loop and scene manager (Unity engine): the host steps frames, loads scenes, registers prefabs, drives input, resets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		struct PendingDestroy
		{
			public Object obj;
			public double due;
		}

		struct Message
		{
			public MethodInfo method;
			public int argc;
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		static readonly List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<Type, Dictionary<string, Message>> messages = new Dictionary<Type, Dictionary<string, Message>>();
		static List<Component> deferred;
		static int eofPass;
		static double fixedAccum;
		static string persistentPath, dataDir, tempDir;
		internal static string loadedLevel = "";

		public static bool quitRequested;
		public static string lastRequestedScene;
		public static event Action<string> MissingScene;
		public static int screenWidth = 1280, screenHeight = 720;
		// exceptions thrown by script messages and coroutines (Unity logs them and carries on)
		public static readonly List<Exception> exceptions = new List<Exception>();

		/// <summary>
		/// Unity's property is read-only and fixed per application. Here it can be set, and Reset
		/// points it at a new temporary folder that the next Reset or process exit deletes.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
				{
					string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
					persistentPath = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "Heckabomb");
					Directory.CreateDirectory(persistentPath);
				}
				return persistentPath;
			}
			set
			{
				PlayerPrefs.Flush();
				persistentPath = value;
				Directory.CreateDirectory(persistentPath);
			}
		}

		public static string dataPath
		{
			get { return dataDir ?? Path.Combine(AppContext.BaseDirectory, "Assets"); }
			set { dataDir = value; Resources.ResetAll(); }
		}

		// ---- frame loop ----

		public static void Step(float dt)
		{
			Time.BeginFrame(dt);
			float fdt = Time.fixedDeltaTime;
			fixedAccum += Time.deltaTime;
			// Runs every fixed step the accumulated time owes, with no cap, while Unity limits
			// catch-up per frame through Time.maximumDeltaTime. For example, Step(1f) at timeScale
			// 1 runs 50 FixedUpdate passes.
			while (fdt > 0f && fixedAccum >= fdt - 1e-6)
			{
				fixedAccum -= fdt;
				RunStarts();
				Time.inFixedStep = true;
				try
				{
					CallAll("FixedUpdate");
					Physics.Simulate(Time.fixedDeltaTime);
				}
				finally { Time.inFixedStep = false; }
			}
			RunStarts();
			CallAll("Update");
			RunCoroutines(false);
			CallAll("LateUpdate");
			foreach (Camera cam in ActiveComponents<Camera>())
			{
				if (!cam.enabled || cam.destroyed) continue;
				foreach (Component c in cam.gameObject.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.Live) Send(mb, "OnPostRender", null);
				}
			}
			RunCoroutines(true);
			ProcessDestroys();
			ProcessLoads();
			Input.EndFrame();
			PlayerPrefs.Flush();
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.Live && mb.started) Send(mb, message, null);
		}

		static void RunStarts()
		{
			while (pendingStarts.Count > 0)
			{
				MonoBehaviour[] batch = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.startQueued = false;
					if (!mb.Live || mb.started || DestroyDue(mb)) continue;
					mb.started = true;
					Send(mb, "Start", null);
				}
			}
		}

		static void QueueStart(MonoBehaviour mb)
		{
			if (mb.started || mb.startQueued) return;
			mb.startQueued = true;
			pendingStarts.Add(mb);
		}

		// ---- objects and lifecycle ----

		internal static void Register(GameObject g) { objects.Add(g); }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject g = objects[i];
				if (!g.destroyed && !g.IsAsset) yield return g;
			}
		}

		static bool ActiveInScene(GameObject g)
		{
			if (g.destroyed) return false;
			for (Transform t = g.transform; t != null; t = t.parentTr) if (!t.go.activeSelfFlag || t.go.asset) return false;
			return true;
		}

		// Every component of type T on scene objects that are active in the hierarchy (not prefabs/assets), in creation order.
		internal static List<T> ActiveComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			for (int i = 0; i < objects.Count; i++)
			{
				GameObject g = objects[i];
				if (!ActiveInScene(g)) continue;
				foreach (Component c in g.components) if (c is T && !c.destroyed) list.Add((T)c);
			}
			return list;
		}

		// Awake for scripts that are now active in the scene, then OnEnable/OnDisable to match their state (deferred inside a scene builder).
		internal static void Wake(List<Component> list)
		{
			if (deferred != null) { deferred.AddRange(list); return; }
			foreach (Component c in list)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || mb.awoken || !ActiveInScene(mb.go)) continue;
				mb.awoken = true;
				if (!mb.registered) { mb.registered = true; behaviours.Add(mb); }
				Send(mb, "Awake", null);
			}
			foreach (Component c in list)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Refresh(mb);
			}
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			if (deferred != null) { deferred.Add(mb); return; }
			bool active = !mb.destroyed && ActiveInScene(mb.go);
			bool should = active && mb.awoken && mb.enabledFlag;
			if (should && !mb.onEnabled)
			{
				mb.onEnabled = true;
				Send(mb, "OnEnable", null);
				QueueStart(mb);
			}
			else if (!should && mb.onEnabled)
			{
				mb.onEnabled = false;
				Send(mb, "OnDisable", null);
			}
			if (!active) StopCoroutines(mb);
		}

		internal static void RefreshTree(GameObject g)
		{
			List<Component> list = new List<Component>();
			GameObject.Collect(g, list, false);
			Wake(list);
		}

		// ---- messages ----

		internal static MethodInfo FindMessage(Type type, string name, bool withArg)
		{
			Message m = GetMessage(type, name, withArg);
			return m.method;
		}

		static Message GetMessage(Type type, string name, bool withArg)
		{
			Dictionary<string, Message> table;
			if (!messages.TryGetValue(type, out table)) messages[type] = table = new Dictionary<string, Message>();
			string key = withArg ? name + "/1" : name;
			Message msg;
			if (table.TryGetValue(key, out msg)) return msg;
			msg = new Message();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && msg.method == null; t = t.BaseType)
			{
				MethodInfo zero = null, one = null;
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					int n = mi.GetParameters().Length;
					if (n == 0 && zero == null) zero = mi;
					if (n == 1 && one == null) one = mi;
				}
				if (withArg && one != null) { msg.method = one; msg.argc = 1; }
				else if (zero != null) { msg.method = zero; msg.argc = 0; }
			}
			table[key] = msg;
			return msg;
		}

		internal static void Send(MonoBehaviour mb, string message, object arg)
		{
			Message m = GetMessage(mb.GetType(), message, arg != null);
			if (m.method == null) return;
			object result;
			try
			{
				result = m.method.Invoke(mb, m.argc == 1 ? new object[] { arg } : null);
			}
			catch (TargetInvocationException ex)
			{
				Report(ex.InnerException ?? ex);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.destroyed && mb.go.activeInHierarchy) StartCoroutine(mb, routine);
		}

		internal static void Report(Exception ex)
		{
			exceptions.Add(ex);
			Debug.LogError(ex.ToString());
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception ex)
			{
				Finish(co);
				Report(ex);
				return;
			}
			if (!more) { Finish(co); return; }
			object y = co.routine.Current;
			co.waitFrame = Time.frameCount;
			co.eofPass = eofPass;
			if (y is WaitForSeconds) co.waitUntil = Time.exactTime + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator) y = StartCoroutine(co.owner, (IEnumerator)y);
			co.wait = y;
		}

		// a coroutine waiting on one that ends resumes at once, as in Unity
		static void Finish(Coroutine co)
		{
			co.done = true;
			foreach (Coroutine parent in coroutines.ToArray())
				if (parent.wait == (object)co && !parent.done && !parent.owner.destroyed && parent.owner.go.activeInHierarchy) Advance(parent);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.wait;
			if (endOfFrame) return w is WaitForEndOfFrame && eofPass > co.eofPass;
			if (w is WaitForEndOfFrame) return false;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (Time.frameCount <= co.waitFrame) return false;
			if (w is WaitForSeconds) return Time.exactTime + 1e-5 >= co.waitUntil;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			if (endOfFrame) eofPass++;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.done = true;
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float t)
		{
			destroys.Add(new PendingDestroy { obj = obj, due = Time.exactTime + Math.Max(0f, t) });
		}

		// an object destroyed this frame before its Start never gets it
		static bool DestroyDue(MonoBehaviour mb)
		{
			double now = Time.exactTime + 1e-5;
			for (Transform t = mb.transform; t != null; t = t.parent)
				if (destroys.Exists(d => d.due <= now && (d.obj == (Object)t.gameObject || d.obj == (Object)mb))) return true;
			return false;
		}

		static void ProcessDestroys()
		{
			double now = Time.exactTime + 1e-5;
			for (int pass = 0; pass < 100; pass++)
			{
				List<PendingDestroy> due = destroys.FindAll(d => d.due <= now);
				if (due.Count == 0) break;
				destroys.RemoveAll(d => d.due <= now);
				foreach (PendingDestroy d in due) DestroyNow(d.obj);
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject g = obj as GameObject;
			Component comp = obj as Component;
			if (g != null)
			{
				List<Component> list = new List<Component>();
				GameObject.Collect(g, list, false);
				foreach (Component c in list)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable", null); }
				}
				foreach (Component c in list)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy", null);
				}
				list.Clear();
				GameObject.Collect(g, list, false);
				foreach (Component c in list)
				{
					if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
					c.destroyed = true;
					c.go.destroyed = true;
				}
				g.destroyed = true;
				g.transform.AttachTo(null);
			}
			else if (comp is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted: destroy the GameObject instead.");
			}
			else if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable", null); }
					if (mb.awoken) Send(mb, "OnDestroy", null);
					StopCoroutines(mb);
				}
				comp.destroyed = true;
				if (comp.go != null) comp.go.components.Remove(comp);
			}
			else obj.destroyed = true;
		}

		// ---- scenes ----

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		// Loads a scene at once (the host's start and tests); scripts' LoadLevel calls wait for the end of the frame.
		public static void LoadScene(string name) { Load(name, false); }

		internal static void RequestLoad(string name, bool additive)
		{
			lastRequestedScene = name;
			loads.Add(new KeyValuePair<string, bool>(name, additive));
		}

		static void ProcessLoads()
		{
			KeyValuePair<string, bool>[] batch = loads.ToArray();
			loads.Clear();
			foreach (KeyValuePair<string, bool> l in batch) Load(l.Key, l.Value);
		}

		static void Load(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject g in objects.ToArray())
					if (!g.destroyed && !g.IsAsset && g.transform.parentTr == null && !g.dontDestroy) DestroyNow(g);
				objects.RemoveAll(g => g.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
				loadedLevel = name;
				Time.LevelLoaded();
			}
			Action builder;
			// Unity logs an error for a scene missing from the build and keeps the current scene.
			// Here a non-additive load has already destroyed the old scene objects, so the result
			// is an empty scene.
			if (!scenes.TryGetValue(name, out builder) || builder == null)
			{
				Debug.Log("Scene '" + name + "' has no builder: loaded empty.");
				if (MissingScene != null) MissingScene(name);
				return;
			}
			if (deferred != null) { builder(); return; }
			deferred = new List<Component>();
			try { builder(); }
			finally
			{
				List<Component> list = deferred;
				deferred = null;
				Wake(list);
			}
		}

		// ---- prefabs ----

		// A GameObject that is an asset, not in the scene: not found, not updated, no Awake for what is added to it.
		public static GameObject CreatePrefab(string name)
		{
			GameObject g = new GameObject(name);
			g.asset = true;
			return g;
		}

		public static void RegisterPrefab(string resourcesPath, GameObject prefab)
		{
			if (!prefab.IsAsset)
			{
				prefab.transform.AttachTo(null);
				prefab.asset = true;
				RefreshTree(prefab);
			}
			prefabs[resourcesPath] = prefab;
		}

		internal static GameObject FindPrefab(string path)
		{
			GameObject g;
			return prefabs.TryGetValue(path, out g) && g ? g : null;
		}

		// ---- input driving ----

		public static void PressKey(KeyCode key) { Input.Press(key); }
		public static void ReleaseKey(KeyCode key) { Input.Release(key); }
		public static void PressMouse(int button) { Input.PressMouse(button); }
		public static void ReleaseMouse(int button) { Input.ReleaseMouse(button); }
		public static void SetMousePosition(Vector3 position) { Input.mousePos = position; }
		public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }

		// ---- reset ----

		static void DeleteTemp()
		{
			if (tempDir == null) return;
			try { Directory.Delete(tempDir, true); }
			catch (Exception) { }
		}

		public static void Reset()
		{
			foreach (GameObject g in objects)
			{
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			pendingStarts.Clear();
			coroutines.Clear();
			destroys.Clear();
			loads.Clear();
			scenes.Clear();
			prefabs.Clear();
			exceptions.Clear();
			deferred = null;
			MissingScene = null;
			fixedAccum = 0;
			eofPass = 0;
			quitRequested = false;
			lastRequestedScene = null;
			loadedLevel = "";
			screenWidth = 1280;
			screenHeight = 720;
			Screen.lockCursor = false;
			Time.ResetAll();
			Input.ResetAll();
			Physics.ResetAll();
			PlayerPrefs.ResetAll();
			AudioListener.ResetAll();
			RenderTexture.ResetAll();
			InControl.InputManager.Reset();
			// A fixed seed after each Reset makes runs repeat, whereas Unity seeds its generator
			// randomly at startup.
			Random.InitState(0);
			dataDir = null;
			Resources.ResetAll();
			if (tempDir == null) AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteTemp();
			DeleteTemp();
			tempDir = Path.Combine(Path.GetTempPath(), "heckabomb-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(tempDir);
			persistentPath = tempDir;
		}
	}
}
