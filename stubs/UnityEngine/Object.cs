// Stand-in for UnityEngine.Object (Unity engine): names, Unity's null, Instantiate (deep copy with remapped references), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string objName;
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		// Called after a MemberwiseClone (built-in components and plain assets): deep-copy own collections here.
		internal virtual void OnCloned() { }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) UnityHost.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyImmediate(Object obj) { if (obj) UnityHost.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go) go.transform.Root.gameObject.dontDestroy = true;
		}

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcRoot == null)
			{
				Object copy = original.ShallowCopy();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				copy.OnCloned();
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcRoot, null, map, pairs);
			root.name = srcRoot.name + "(Clone)";
			Transform st = srcRoot.transform;
			root.transform.SetLocal(place ? position : st.position, place ? rotation : st.rotation, st.localScale);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				if (p.Key is MonoBehaviour) CopySerialized(p.Key, p.Value, map);
				else if (!(p.Key is Transform)) { RemapFields(p.Value, map); p.Value.OnCloned(); }
			}
			List<Component> all = new List<Component>();
			foreach (KeyValuePair<Component, Component> p in pairs) all.Add(p.Value);
			UnityHost.Wake(all);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
			Transform st = src.transform;
			if (parent != null) go.transform.AttachTo(parent);
			go.transform.SetLocal(st.localPosition, st.localRotation, st.localScale);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc;
				if (c is MonoBehaviour)
				{
					// Each MonoBehaviour clone is built by its constructor and field initializers,
					// then CopySerialized overwrites only the fields that SerializedFields lists.
					nc = (Component)Activator.CreateInstance(c.GetType(), true);
					((Behaviour)nc).enabledFlag = ((Behaviour)c).enabledFlag;
				}
				else
				{
					nc = (Component)c.ShallowCopy();
					nc.destroyed = false;
				}
				nc.go = go;
				go.components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			for (int i = 0; i < st.childCount; i++) CloneTree(st.GetChild(i).gameObject, go.transform, map, pairs);
			return go;
		}

		// Unity-serialized fields (public, not static/readonly/[NonSerialized]) from the concrete type up to MonoBehaviour.
		static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<Type, List<FieldInfo>> ownFields = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (serializedFields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					// Non-public fields are skipped, so a private field marked [SerializeField]
					// keeps its initial value in the clone; Unity's Instantiate copies such fields
					// too.
					if (!f.IsPublic) continue;
					if (IsSerializable(f.FieldType)) list.Add(f);
				}
			}
			serializedFields[type] = list;
			return list;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			// A List of Lists, or an array of Lists, passes this check and is copied, though
			// Unity's serializer skips nested containers and leaves such a field at its initial
			// value.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static void CopySerialized(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(CopyValue(e, map, depth));
				return n;
			}
			// Plain objects nested deeper than depth 7 are handed over by reference, so the source
			// and the clone share them; Unity's serializer never shares such plain objects between
			// an original and its clone.
			if (t.Namespace == "UnityEngine" || depth > 7) return v;
			// a [Serializable] plain class or struct: copied field by field, as Unity's serializer does
			object copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? (t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t)) : Activator.CreateInstance(t, true);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// The same public-only rule holds inside nested serializable classes and structs,
				// again unlike Unity, which also copies their [SerializeField] private fields.
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !f.IsPublic) continue;
				if (IsSerializable(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			}
			return copy;
		}

		// Built-in components: fields declared below Component/Behaviour that point into the copied tree are remapped.
		static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			Type type = c.GetType();
			List<FieldInfo> list;
			if (!ownFields.TryGetValue(type, out list))
			{
				list = new List<FieldInfo>();
				for (Type t = type; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						if (!f.IsInitOnly && !f.IsLiteral && RefersObjects(f.FieldType)) list.Add(f);
				ownFields[type] = list;
			}
			foreach (FieldInfo f in list)
			{
				object v = f.GetValue(c);
				if (v == null) continue;
				if (v is Object) { Object m; if (map.TryGetValue((Object)v, out m)) f.SetValue(c, m); continue; }
				bool hit = false;
				foreach (object e in (IEnumerable)v) if (e is Object && map.ContainsKey((Object)e)) { hit = true; break; }
				if (hit) f.SetValue(c, CopyValue(v, map, 0));
			}
		}

		static bool RefersObjects(Type t)
		{
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return typeof(Object).IsAssignableFrom(t.GetElementType());
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]);
		}
	}
}
