// Stand-in for UnityEngine.Input and KeyCode (Unity engine): keys, mouse and axes driven by the host; Down edges last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only some of Unity's key codes are defined, each with Unity's number.
	/// </summary>
	public enum KeyCode
	{
		Backspace = 8,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad1, Keypad2,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6,
		RightShift = 303, LeftShift = 304,
		LeftAlt = 308
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3];
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 mousePos;

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyDown(string name) { return down.Contains(KeyFromName(name)); }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && mouseDown[button]; }
		public static bool anyKeyDown { get { return down.Count > 0 || mouseDown[0] || mouseDown[1] || mouseDown[2]; } }
		public static Vector3 mousePosition { get { return mousePos; } }
		/// <summary>
		/// This is fixed at true in this stub, while Unity reports whether a mouse is actually
		/// attached.
		/// </summary>
		public static bool mousePresent { get { return true; } }

		/// <summary>
		/// An axis the host never set reads 0 here, where Unity throws an ArgumentException for an
		/// axis that is not set up in its input settings.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// Unity's key names: "a".."z", "space", "return", "escape", "backspace", arrows as "up"..., "f1"..., "[0]" keypad, "left shift" ...
		static KeyCode KeyFromName(string name)
		{
			string n = name.ToLowerInvariant();
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
			switch (n)
			{
				case "space": return KeyCode.Space;
				case "return": return KeyCode.Return;
				case "enter": return KeyCode.KeypadEnter;
				case "escape": return KeyCode.Escape;
				case "backspace": return KeyCode.Backspace;
				case "pause": return KeyCode.Pause;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left alt": return KeyCode.LeftAlt;
				case "[0]": return KeyCode.Keypad0;
				case "[1]": return KeyCode.Keypad1;
				case "[2]": return KeyCode.Keypad2;
			}
			if (n.Length == 2 && n[0] == 'f' && n[1] >= '1' && n[1] <= '6') return KeyCode.F1 + (n[1] - '1');
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		internal static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
		internal static void Release(KeyCode key) { held.Remove(key); }

		internal static void PressMouse(int b)
		{
			if (!mouseHeld[b]) mouseDown[b] = true;
			mouseHeld[b] = true;
		}

		internal static void ReleaseMouse(int b) { mouseHeld[b] = false; }

		internal static void EndFrame()
		{
			down.Clear();
			Array.Clear(mouseDown, 0, 3);
		}

		internal static void ResetAll()
		{
			held.Clear();
			EndFrame();
			Array.Clear(mouseHeld, 0, 3);
			axes.Clear();
			mousePos = Vector3.zero;
		}
	}
}
