// Stand-in for InControl.InputManager (InControl input library): one device, always there; UnityHost.Reset resets it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	public static class InputManager
	{
		static InputDevice device;
		static ReadOnlyCollection<InputDevice> devices;

		static InputManager()
		{
			Reset();
		}

		public static InputDevice ActiveDevice { get { return device; } }
		public static ReadOnlyCollection<InputDevice> Devices { get { return devices; } }

		// A fresh device with nothing pressed.
		internal static void Reset()
		{
			device = new InputDevice();
			devices = new List<InputDevice> { device }.AsReadOnly();
		}
	}
}
