// Stand-in for UnityEngine.GameObject (Unity engine): components, tag, layer, activation, scene lookups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Tags and layers are stored without Unity's checks: any tag string or layer number is
	/// accepted here, where Unity rejects tags that are not defined in the project.
	/// </summary>
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true, asset, dontDestroy;
		Transform tr;
		string tagName = "Untagged";
		int layerIndex;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			UnityHost.Register(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
		/// <summary>
		/// Any int is kept, where Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get { return layerIndex; } set { layerIndex = value; } }
		public bool activeSelf { get { return activeSelfFlag; } }

		internal bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTr) if (!t.go.activeSelfFlag) return false;
				return true;
			}
		}

		// an asset (prefab) tree is not in the scene: no messages, not found
		internal bool IsAsset
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTr) if (t.go.asset) return true;
				return false;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			UnityHost.RefreshTree(this);
		}

		public bool CompareTag(string t) { return tagName == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type t)
		{
			if (t == typeof(Transform)) return tr;
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			if (t.Name == "TextMesh" && GetComponent<MeshRenderer>() == null) AddComponent(typeof(MeshRenderer));
			UnityHost.Wake(new List<Component> { c });
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type t)
		{
			foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public Component GetComponent(string typeName)
		{
			foreach (Component c in components)
			{
				if (c.destroyed) continue;
				for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
					if (t.Name == typeName) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			foreach (Component c in ActiveTree()) if (c is T) return (T)(object)c;
			return default(T);
		}

		internal Component GetComponentInChildren(Type t)
		{
			foreach (Component c in ActiveTree()) if (t.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in ActiveTree()) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		// components of this object and its active descendants, depth first (the object itself must be active too)
		List<Component> ActiveTree()
		{
			List<Component> list = new List<Component>();
			if (activeInHierarchy) Collect(this, list, true);
			return list;
		}

		internal static void Collect(GameObject g, List<Component> list, bool activeOnly)
		{
			if (activeOnly && !g.activeSelfFlag) return;
			foreach (Component c in g.components) if (!c.destroyed) list.Add(c);
			foreach (Transform child in g.tr.children) Collect(child.go, list, activeOnly);
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			int slash = name.IndexOf('/');
			bool rooted = name.StartsWith("/");
			if (rooted) { name = name.Substring(1); slash = name.IndexOf('/'); }
			string head = slash < 0 ? name : name.Substring(0, slash);
			foreach (GameObject g in UnityHost.SceneObjects())
			{
				if (g.name != head || (rooted && g.tr.parentTr != null) || !g.activeInHierarchy) continue;
				if (slash < 0) return g;
				Transform t = g.tr.Find(name.Substring(slash + 1));
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in UnityHost.SceneObjects()) if (g.tagName == tag && g.activeInHierarchy) list.Add(g);
			return list.ToArray();
		}

		/// <summary>
		/// A tag that is not defined gives null here, where Unity throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in UnityHost.SceneObjects()) if (g.tagName == tag && g.activeInHierarchy) return g;
			return null;
		}

		// Calls the named message (private methods too) on every MonoBehaviour of this object, with arg when the method takes one parameter.
		internal void Dispatch(string message, object arg)
		{
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.awoken && !mb.destroyed) UnityHost.Send(mb, message, arg);
			}
		}
	}
}
