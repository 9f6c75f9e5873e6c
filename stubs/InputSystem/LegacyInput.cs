// Stand-in for the engine's legacy Input class and KeyCode, reading the same devices as the input library.
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>
    /// Only some engine key codes exist here, with the engine's numbers; keypad keys and joystick
    /// buttons, for example, are missing.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Key(key)?.isPressed ?? false;
        public static bool GetKeyDown(KeyCode key) => Key(key)?.wasPressedThisFrame ?? false;
        public static bool GetKeyUp(KeyCode key) => Key(key)?.wasReleasedThisFrame ?? false;
        public static bool GetMouseButton(int button) => MouseButton(button)?.isPressed ?? false;
        public static bool GetMouseButtonDown(int button) => MouseButton(button)?.wasPressedThisFrame ?? false;
        public static bool GetMouseButtonUp(int button) => MouseButton(button)?.wasReleasedThisFrame ?? false;

        // The default axes: mouse motion at 0.1 a pixel, the wheel at 0.1 a notch.
        public static float GetAxis(string axisName)
        {
            var mouse = Mouse.current;
            switch (axisName)
            {
                case "Mouse X": return mouse.delta.ReadValue().x * 0.1f;
                case "Mouse Y": return mouse.delta.ReadValue().y * 0.1f;
                case "Mouse ScrollWheel": return mouse.scroll.ReadValue().y / 120f * 0.1f;
                // Unity's default input settings also define Horizontal, Vertical and Fire1, which
                // throw here.
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        static ButtonControl MouseButton(int button)
        {
            var mouse = Mouse.current;
            return button == 0 ? mouse.leftButton : button == 1 ? mouse.rightButton : button == 2 ? mouse.middleButton : null;
        }

        static ButtonControl Key(KeyCode key)
        {
            if (key >= KeyCode.Mouse0) return MouseButton(key - KeyCode.Mouse0);
            if (key == KeyCode.None) return null;
            var n = key.ToString();
            n = key == KeyCode.Return ? "enter" : key == KeyCode.LeftControl ? "leftCtrl" : key == KeyCode.RightControl ? "rightCtrl"
                : n.StartsWith("Alpha") ? "digit" + n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
            return Keyboard.current.controls.TryGetValue(n, out var c) ? c as ButtonControl : null;
        }
    }
}
