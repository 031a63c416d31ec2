// Stand-in for UnityEngine's renderers, Material, Shader, Mesh, MeshFilter, Light, LensFlare, Skybox and ParticleSystem (Unity engine): state only, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = { new Material((Shader)null) { name = "Default-Material" } };
		bool[] own = { false };

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public bool useLightProbes { get; set; } = true;

		// The first get of material(s) gives this renderer its own copy of each shared material, as Unity does.
		Material Own(int i)
		{
			if (!own[i] && mats[i] != null)
			{
				Material src = mats[i];
				mats[i] = Instantiate(src);
				mats[i].name = src.name + " (Instance)";
				own[i] = true;
			}
			return mats[i];
		}

		public Material material
		{
			get { return mats.Length == 0 ? null : Own(0); }
			set
			{
				if (mats.Length == 0) { mats = new Material[1]; own = new bool[1]; }
				mats[0] = value; own[0] = false;
			}
		}

		public Material sharedMaterial
		{
			get { return mats.Length == 0 ? null : mats[0]; }
			set { material = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mats.Length; i++) Own(i);
				return (Material[])mats.Clone();
			}
			set
			{
				mats = value == null ? new Material[0] : (Material[])value.Clone();
				own = new bool[mats.Length];
			}
		}

		internal override void OnCloned()
		{
			mats = (Material[])mats.Clone();
			own = new bool[mats.Length];
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			Array.Resize(ref positions, Math.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			// An index out of range is ignored silently here; Unity logs an error instead.
			if (index >= 0 && index < positions.Length) positions[index] = position;
		}

		internal override void OnCloned()
		{
			base.OnCloned();
			positions = (Vector3[])positions.Clone();
		}
	}

	public class Shader : Object
	{
		Shader() { }

		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		Shader shaderRef;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader) { shaderRef = shader; name = ""; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return Get(scales, "_MainTex", new Vector2(1f, 1f)); } set { scales["_MainTex"] = value; } }

		static T Get<T>(Dictionary<string, T> d, string key, T fallback)
		{
			T v;
			return d.TryGetValue(key, out v) ? v : fallback;
		}

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public Color GetColor(string propertyName)
		{
			Color fallback = propertyName == "_Color" ? Color.white : propertyName == "_TintColor" ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : Color.clear;
			return Get(colors, propertyName, fallback);
		}
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(floats, propertyName, 0f); }
		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
		/// <summary>
		/// A texture set by property ID is kept under its own key, so GetTexture by name does not
		/// see it, whereas in Unity the ID and the name refer to the same property.
		/// </summary>
		public void SetTexture(int nameID, Texture value) { textures["#" + nameID] = value; }
		public Texture GetTexture(string propertyName) { return Get(textures, propertyName, null); }
		public void SetTextureOffset(string propertyName, Vector2 value) { offsets[propertyName] = value; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(offsets, propertyName, new Vector2(0f, 0f)); }

		public bool HasProperty(string propertyName)
		{
			// These three names count as present on every material whatever its shader, and any
			// other name only once it has been set; in Unity the answer depends on the shader's
			// properties.
			return propertyName == "_Color" || propertyName == "_MainTex" || propertyName == "_TintColor"
				|| colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName)
				|| offsets.ContainsKey(propertyName) || scales.ContainsKey(propertyName);
		}

		internal override void OnCloned()
		{
			colors = new Dictionary<string, Color>(colors);
			floats = new Dictionary<string, float>(floats);
			textures = new Dictionary<string, Texture>(textures);
			offsets = new Dictionary<string, Vector2>(offsets);
			scales = new Dictionary<string, Vector2>(scales);
		}
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];

		public Mesh() { name = ""; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int vertexCount { get { return verts.Length; } }

		internal override void OnCloned() { verts = (Vector3[])verts.Clone(); }
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool own;

		// Like Renderer.material: the first get gives this filter its own copy of the shared mesh (a new one if none).
		public Mesh mesh
		{
			get
			{
				if (!own)
				{
					if (shared == null) shared = new Mesh();
					else { Mesh src = shared; shared = Instantiate(src); shared.name = src.name + " Instance"; }
					own = true;
				}
				return shared;
			}
			set { shared = value; own = false; }
		}

		/// <summary>
		/// Read-only in this stub, unlike Unity's MeshFilter.sharedMesh, which can also be set.
		/// </summary>
		public Mesh sharedMesh { get { return shared; } }

		internal override void OnCloned() { own = false; }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
	}

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	// Plays on awake (and again in each clone); a non-looping system stops once its duration and particle lifetime have run out.
	public class ParticleSystem : Component
	{
		/// <summary>
		/// Fixed at Unity's default of 5 seconds and cannot be changed here, while Unity lets the
		/// start lifetime be set.
		/// </summary>
		const float startLifetime = 5f;
		bool playing = true;
		float started = Time.timeSinceLevelLoad;

		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float emissionRate { get; set; } = 10f;

		public bool isPlaying
		{
			get
			{
				float now = Time.timeSinceLevelLoad;
				if (now < started) started = now;
				if (playing && !loop && now - started >= duration + startLifetime) playing = false;
				return playing;
			}
		}

		public void Play()
		{
			if (isPlaying) return;
			playing = true;
			started = Time.timeSinceLevelLoad;
		}

		public void Stop() { playing = false; }

		internal override void OnCloned()
		{
			playing = true;
			started = Time.timeSinceLevelLoad;
		}
	}
}
