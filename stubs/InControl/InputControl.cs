// Stand-in for InControl's controls (InControl input library): one- and two-axis controls that read as bool (pressed) and float (value).
using System;
using UnityEngine;

namespace InControl
{
	public class OneAxisInputControl
	{
		Func<bool, float> read;

		internal OneAxisInputControl(Func<bool, float> read)
		{
			this.read = read;
		}

		// The value now, or (last) the value during the previous frame.
		internal virtual float Read(bool last)
		{
			return read(last);
		}

		public float Value { get { return Read(false); } }
		public bool IsPressed { get { return Read(false) != 0f; } }
		public bool WasPressed { get { return Read(false) != 0f && Read(true) == 0f; } }

		public static implicit operator bool(OneAxisInputControl c)
		{
			return c.IsPressed;
		}

		public static implicit operator float(OneAxisInputControl c)
		{
			return c.Value;
		}
	}

	// A control the host sets (InputDevice.SetValue) between frames. Time.frameCount advances as a frame begins, so a
	// value set while frameCount reads s applies from frame s + 1; the value before each of the last two set frames is
	// kept, which gives the value during the previous frame for WasPressed whenever anyone reads it.
	public class InputControl : OneAxisInputControl
	{
		float value, before1, before0;
		int set1 = int.MinValue, set0 = int.MinValue;

		internal InputControl() : base(null)
		{
		}

		internal override float Read(bool last)
		{
			int f = Time.frameCount;
			if (f < set1)
			{
				set1 = set0 = int.MinValue;
			}
			if (!last)
			{
				return value;
			}
			return set1 < f - 1 ? value : (set0 < f - 1 ? before1 : before0);
		}

		internal void Set(float v)
		{
			int f = Time.frameCount;
			if (f < set1)
			{
				set1 = set0 = int.MinValue;
			}
			if (set1 != f)
			{
				set0 = set1;
				before0 = before1;
				set1 = f;
				before1 = value;
			}
			value = v;
		}
	}

	public class TwoAxisInputControl
	{
		Func<bool, Vector2> read;

		internal TwoAxisInputControl(Func<bool, Vector2> read)
		{
			this.read = read;
			Up = new OneAxisInputControl(l => Math.Max(0f, read(l).y));
			Down = new OneAxisInputControl(l => Math.Max(0f, -read(l).y));
			Left = new OneAxisInputControl(l => Math.Max(0f, -read(l).x));
			Right = new OneAxisInputControl(l => Math.Max(0f, read(l).x));
		}

		public OneAxisInputControl Up { get; private set; }
		public OneAxisInputControl Down { get; private set; }
		public OneAxisInputControl Left { get; private set; }
		public OneAxisInputControl Right { get; private set; }
		public float X { get { return read(false).x; } }
		public float Y { get { return read(false).y; } }
		public Vector2 Vector { get { return read(false); } }
	}
}
