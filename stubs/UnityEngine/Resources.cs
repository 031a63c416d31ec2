// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): registered prefabs, then files under dataPath's Resources folders, typed by extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static List<string> roots;
		static readonly string[] textExt = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
		static readonly string[] imageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".tif", ".tiff", ".bmp", ".gif" };
		static readonly string[] audioExt = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };
		static readonly string[] modelExt = { ".fbx", ".obj", ".blend" };
		static readonly string[] fontExt = { ".ttf", ".otf", ".fontsettings" };

		public static Object Load(string path)
		{
			GameObject prefab = UnityHost.FindPrefab(path);
			if (prefab != null) return prefab;
			Object o;
			if (cache.TryGetValue(path, out o) && o) return o;
			string file = FindFile(path);
			if (file == null) return null;
			o = LoadFile(file, Path.GetFileNameWithoutExtension(file));
			if (o != null) cache[path] = o;
			return o;
		}

		internal static void ResetAll()
		{
			cache.Clear();
			roots = null;
		}

		static List<string> Roots()
		{
			if (roots != null) return roots;
			roots = new List<string>();
			string data = UnityHost.dataPath;
			if (Directory.Exists(data))
				foreach (string d in Directory.GetDirectories(data, "*", SearchOption.AllDirectories))
					if (Path.GetFileName(d) == "Resources") roots.Add(d);
			roots.Sort(StringComparer.Ordinal);
			return roots;
		}

		// path segments match case-insensitively (Unity's asset database is not case-sensitive)
		static string FindFile(string path)
		{
			string[] parts = path.Split('/');
			foreach (string root in Roots())
			{
				string dir = root;
				for (int i = 0; i < parts.Length - 1 && dir != null; i++) dir = Match(Directory.GetDirectories(dir), parts[i], false);
				if (dir == null) continue;
				string file = Match(Directory.GetFiles(dir), parts[parts.Length - 1], true);
				if (file != null) return file;
			}
			return null;
		}

		static string Match(string[] entries, string name, bool file)
		{
			Array.Sort(entries, StringComparer.Ordinal);
			foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
				foreach (string e in entries)
				{
					string n = file ? Path.GetFileNameWithoutExtension(e) : Path.GetFileName(e);
					if (string.Equals(n, name, cmp) && (!file || Kind(e) != null)) return e;
				}
			return null;
		}

		static string Kind(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".mat") return "material";
			if (Array.IndexOf(textExt, ext) >= 0) return "text";
			if (Array.IndexOf(imageExt, ext) >= 0) return "texture";
			if (Array.IndexOf(audioExt, ext) >= 0) return "audio";
			if (Array.IndexOf(modelExt, ext) >= 0) return "model";
			return Array.IndexOf(fontExt, ext) >= 0 ? "font" : null;
		}

		static Object LoadFile(string file, string name)
		{
			// Only text and the size of a PNG come from the file's bytes. Audio, fonts and models
			// load empty, a model being a prefab with a blank Mesh, and a material has no shader.
			// Non-PNG images are blank 4x4 textures, where Unity imports the asset's real content.
			string kind = Kind(file);
			byte[] data = File.ReadAllBytes(file);
			Object o;
			if (kind == "text") o = new TextAsset(data);
			else if (kind == "texture") o = NewTexture(data);
			else if (kind == "audio") o = new AudioClip();
			else if (kind == "font") o = new Font();
			else if (kind == "model")
			{
				GameObject g = UnityHost.CreatePrefab(name);
				g.AddComponent<MeshFilter>().mesh = new Mesh();
				g.AddComponent<MeshRenderer>();
				o = g;
			}
			else o = new Material((Shader)null);
			o.name = name;
			return o;
		}

		// a placeholder (empty) image is a blank 4x4 texture; a PNG keeps its size from the header
		static Texture2D NewTexture(byte[] data)
		{
			int w = 4, h = 4;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return new Texture2D(w, h);
		}
	}
}
