/*
 * Static input queries for gameplay and menus. Movement and fire read the keyboard only (WASD or
 * arrows, Space). The cursor, confirm and cancel queries also read the InControl active device.
 * Is* methods report a held state and Was* methods report a press on this frame. The single |
 * evaluates every operand rather than stopping at the first true one.
 */
using UnityEngine;

public class Controls : MonoBehaviour {

    /// <summary>
    /// An analog direction must exceed 0.75 to count as held, so a slight stick tilt does not move
    /// a menu cursor.
    /// </summary>
    private static float DIRECTION_THRESHOLD = .75f;

    public static bool IsLeftPressed() {
        return Input.GetKey(KeyCode.A) | Input.GetKey(KeyCode.LeftArrow);
    }

    public static bool IsRightPressed() {
        return Input.GetKey(KeyCode.D) | Input.GetKey(KeyCode.RightArrow);
    }

    public static bool IsUpPressed() {
        return Input.GetKey(KeyCode.W) | Input.GetKey(KeyCode.UpArrow);
    }

    public static bool IsDownPressed() {
        return Input.GetKey(KeyCode.S) | Input.GetKey(KeyCode.DownArrow);
    }

    public static bool IsFirePressed() {
        return Input.GetKey (KeyCode.Space);
    }
    
    public static bool WasFirePressed() {
        return Input.GetKeyDown (KeyCode.Space);
    }
    
    /// <summary>
    /// A press from the keyboard or the pad's d-pad/stick direction counts, for one frame only.
    /// </summary>
    public static bool WasCursorUpPressed() {
        return Input.GetKeyDown (KeyCode.W) | Input.GetKeyDown (KeyCode.UpArrow) | InControl.InputManager.ActiveDevice.Direction.Up.WasPressed  ;
    }
    
    public static bool WasCursorDownPressed() {
        return Input.GetKeyDown (KeyCode.S) | Input.GetKeyDown (KeyCode.DownArrow) | InControl.InputManager.ActiveDevice.Direction.Down.WasPressed;
    }
    
    public static bool WasCursorLeftPressed() {
        return Input.GetKeyDown (KeyCode.A) | Input.GetKeyDown (KeyCode.LeftArrow) | InControl.InputManager.ActiveDevice.Direction.Left.WasPressed;
    }
    
    public static bool WasCursorRightPressed() {
        return Input.GetKeyDown (KeyCode.D) | Input.GetKeyDown (KeyCode.RightArrow) | InControl.InputManager.ActiveDevice.Direction.Right.WasPressed;
    }
    
    /// <summary>
    /// Held-state variants for repeated cursor movement, combining held keys with the analog
    /// threshold.
    /// </summary>
    public static bool IsCursorLeftPressed() {
        return Input.GetKey (KeyCode.A) | Input.GetKey (KeyCode.LeftArrow) | InControl.InputManager.ActiveDevice.Direction.Left.Value > DIRECTION_THRESHOLD;
    }
    
    public static bool IsCursorRightPressed() {
        return Input.GetKey (KeyCode.D) | Input.GetKey (KeyCode.RightArrow) | InControl.InputManager.ActiveDevice.Direction.Right.Value > DIRECTION_THRESHOLD;
    }
    
    public static bool IsCursorUpPressed() {
        return Input.GetKey (KeyCode.W) | Input.GetKey (KeyCode.UpArrow) | InControl.InputManager.ActiveDevice.Direction.Up.Value > DIRECTION_THRESHOLD;
    }
    
    public static bool IsCursorDownPressed() {
        return Input.GetKey (KeyCode.S) | Input.GetKey (KeyCode.DownArrow) | InControl.InputManager.ActiveDevice.Direction.Down.Value > DIRECTION_THRESHOLD;
    }
    
    public static bool WasConfirmPressed() {
        // Confirm accepts the left mouse button, Return, Space, keypad Enter, the pad's Action1 or
        // Start.
        return Input.GetMouseButtonDown(0) | Input.GetKeyDown (KeyCode.Return) | Input.GetKeyDown (KeyCode.Space) |  Input.GetKeyDown (KeyCode.KeypadEnter) | InControl.InputManager.ActiveDevice.Action1.WasPressed | InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Start).WasPressed ;
    }
    
    public static bool WasCancelPressed() {
        // Cancel accepts Escape, the pad's Action2 or Back.
        return Input.GetKeyDown (KeyCode.Escape) | InControl.InputManager.ActiveDevice.Action2.WasPressed | InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Back).WasPressed ;
    }

}
