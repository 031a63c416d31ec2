// Stand-in for UnityEngine.LayerMask (Unity engine): a layer bit mask; layer names and numbers from ProjectSettings/TagManager.asset.
using System;
using System.IO;

namespace UnityEngine
{
	public struct LayerMask
	{
		static string[] layers;
		int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int mask) { LayerMask m; m.value = mask; return m; }

		public static int NameToLayer(string layerName)
		{
			string[] names = Layers();
			for (int i = 0; i < names.Length; i++) if (names[i] == layerName && layerName != "") return i;
			return -1;
		}

		// reads the "layers:" list (32 entries, "- name" per line) of the settings file
		static string[] Layers()
		{
			if (layers != null) return layers;
			string[] names = new string[32];
			for (int i = 0; i < 32; i++) names[i] = "";
			string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
			if (!File.Exists(file)) Debug.LogWarning("No layer settings at " + file);
			else
			{
				bool inLayers = false;
				int n = 0;
				foreach (string raw in File.ReadAllLines(file))
				{
					string line = raw.Trim();
					if (line.StartsWith("#") || line == "") continue;
					if (line.EndsWith(":")) { inLayers = line == "layers:"; continue; }
					if (inLayers && line.StartsWith("-") && n < 32) names[n++] = line.Substring(1).Trim();
				}
			}
			layers = names;
			return layers;
		}
	}
}
