// Stand-in for UnityEngine.PlayerPrefs (Unity engine): typed key/value prefs kept in playerprefs.json under persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// each value is stored as [type, text]: "i" int, "f" float, "s" string
		static Dictionary<string, string[]> values;
		static string loadedFrom;
		static bool dirty;

		static string FilePath { get { return Path.Combine(UnityHost.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, string[]> Data
		{
			get
			{
				string file = FilePath;
				// When persistentDataPath changes, prefs are reloaded from the new file and
				// unsaved edits are dropped. Unity keeps one store per application.
				if (values == null || loadedFrom != file)
				{
					values = File.Exists(file)
						? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file))
						: new Dictionary<string, string[]>();
					loadedFrom = file;
					dirty = false;
				}
				return values;
			}
		}

		static string[] Get(string key, string type)
		{
			string[] v;
			return Data.TryGetValue(key, out v) && v[0] == type ? v : null;
		}

		static void Set(string key, string type, string text)
		{
			Data[key] = new string[] { type, text };
			dirty = true;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			string[] v = Get(key, "i");
			return v == null ? defaultValue : int.Parse(v[1], CultureInfo.InvariantCulture);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string[] v = Get(key, "f");
			return v == null ? defaultValue : float.Parse(v[1], CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue)
		{
			string[] v = Get(key, "s");
			return v == null ? defaultValue : v[1];
		}

		public static void SetInt(string key, int value) { Set(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s", value ?? ""); }

		public static void Save()
		{
			dirty = values != null;
			Flush();
		}

		internal static void Flush()
		{
			if (!dirty || values == null || loadedFrom == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
			dirty = false;
		}

		internal static void ResetAll()
		{
			values = null;
			loadedFrom = null;
			dirty = false;
		}
	}
}
