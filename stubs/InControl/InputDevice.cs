// Stand-in for InControl.InputDevice (InControl input library): the one game pad. SetValue/Press/Release are the host side.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum InputControlType
	{
		Action1, Action2, Action3, Action4, LeftBumper, RightBumper, LeftTrigger, RightTrigger, Start, Back,
		LeftStickX, LeftStickY, RightStickX, RightStickY, DPadUp, DPadDown, DPadLeft, DPadRight
	}

	public class InputDevice
	{
		static readonly InputControl none = new InputControl();
		static readonly InputControlType[] buttons =
		{
			InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
			InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.LeftTrigger, InputControlType.RightTrigger,
			InputControlType.Start, InputControlType.Back
		};
		Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		internal InputDevice()
		{
			foreach (InputControlType t in Enum.GetValues(typeof(InputControlType)))
			{
				controls[t] = new InputControl();
			}
			Direction = new TwoAxisInputControl(DirectionVector);
		}

		// The d-pad or the left stick, whichever is pushed further.
		Vector2 DirectionVector(bool last)
		{
			float px = controls[InputControlType.DPadRight].Read(last) - controls[InputControlType.DPadLeft].Read(last);
			float py = controls[InputControlType.DPadUp].Read(last) - controls[InputControlType.DPadDown].Read(last);
			float sx = controls[InputControlType.LeftStickX].Read(last);
			float sy = controls[InputControlType.LeftStickY].Read(last);
			return px * px + py * py >= sx * sx + sy * sy ? new Vector2(px, py) : new Vector2(sx, sy);
		}

		public InputControl Action1 { get { return controls[InputControlType.Action1]; } }
		public InputControl Action2 { get { return controls[InputControlType.Action2]; } }
		public InputControl Action3 { get { return controls[InputControlType.Action3]; } }
		public InputControl Action4 { get { return controls[InputControlType.Action4]; } }
		public InputControl LeftBumper { get { return controls[InputControlType.LeftBumper]; } }
		public InputControl RightBumper { get { return controls[InputControlType.RightBumper]; } }
		public InputControl LeftTrigger { get { return controls[InputControlType.LeftTrigger]; } }
		public InputControl RightTrigger { get { return controls[InputControlType.RightTrigger]; } }
		public InputControl LeftStickX { get { return controls[InputControlType.LeftStickX]; } }
		public InputControl LeftStickY { get { return controls[InputControlType.LeftStickY]; } }
		public InputControl RightStickX { get { return controls[InputControlType.RightStickX]; } }
		public InputControl RightStickY { get { return controls[InputControlType.RightStickY]; } }
		public InputControl DPadLeft { get { return controls[InputControlType.DPadLeft]; } }
		public InputControl DPadRight { get { return controls[InputControlType.DPadRight]; } }
		public TwoAxisInputControl Direction { get; private set; }

		// The first button held down, or a control that is never pressed.
		public InputControl AnyButton
		{
			get
			{
				foreach (InputControlType t in buttons)
				{
					if (controls[t].IsPressed)
					{
						return controls[t];
					}
				}
				return none;
			}
		}

		public InputControl GetControl(InputControlType type)
		{
			return controls[type];
		}

		/// <summary>
		/// Does nothing in this stub, unlike InControl, which sends the intensity to the device's
		/// vibration motors.
		/// </summary>
		public void Vibrate(float intensity)
		{
		}

		// Host side: set a control's value (buttons 0 or 1, axes -1..1).
		public void SetValue(InputControlType type, float value)
		{
			controls[type].Set(value);
		}

		public void Press(InputControlType type)
		{
			SetValue(type, 1f);
		}

		public void Release(InputControlType type)
		{
			SetValue(type, 0f);
		}
	}
}
