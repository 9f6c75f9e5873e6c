// Not part of the input library: what the console host and the tests call to press keys, move the mouse and plug a gamepad.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // A control is a path ("<Keyboard>/space", "<Mouse>/leftButton", "<Gamepad>/dpad/up") or a bare name looked up on
    // the keyboard, then the mouse, then the gamepad. Every change shows at the start of the next frame.
    public static class HostInput
    {
        // Down during the next frame, released the frame after.
        public static void Press(string control) => Button(control).tap = true;
        public static void Hold(string control) => Button(control).held = true;
        public static void Release(string control) => Button(control).held = false;

        // The delta of the next frame, by which the position moves too.
        public static void MoveMouse(Vector2 delta) => InputRuntime.mouse.pendingDelta += delta;
        public static void SetMousePosition(Vector2 position) => InputRuntime.mouse.pendingPosition = position;
        // The wheel during the next frame, in the library's units: 120 a notch.
        public static void Scroll(Vector2 delta) => InputRuntime.mouse.pendingScroll += delta;

        public static void AddGamepad(string name) => InputRuntime.gamepad = new Gamepad(name);
        public static void RemoveGamepad() => InputRuntime.gamepad = null;

        // For tests: everything released, no gamepad, no rebinding under way, and the project-wide actions read
        // afresh on next use (no overrides, no callbacks).
        public static void Reset()
        {
            InputRuntime.keyboard.Clear();
            InputRuntime.mouse.Clear();
            InputRuntime.gamepad = null;
            InputRuntime.rebinds.Clear();
            InputRuntime.enabledActions.Clear();
            InputSystem.Forget();
        }

        static ButtonControl Button(string control)
        {
            var found = InputRuntime.Find(control);
            if (found is ButtonControl button) return button;
            if (found != null) throw new ArgumentException($"'{control}' is not a button: use MoveMouse, SetMousePosition or Scroll for the mouse, or a stick's up/down/left/right.", nameof(control));
            var bare = control.StartsWith("<Gamepad>/", StringComparison.OrdinalIgnoreCase) ? control.Substring(10) : control;
            if (InputRuntime.gamepad == null && new Gamepad("").controls.ContainsKey(bare))
                throw new ArgumentException($"'{control}' is on a gamepad and none is plugged: call HostInput.AddGamepad first.", nameof(control));
            throw new ArgumentException($"Unknown control '{control}': give a path like \"<Keyboard>/space\", \"<Mouse>/leftButton\", \"<Gamepad>/buttonSouth\" or a control name like \"space\", \"digit1\", \"leftShift\".", nameof(control));
        }
    }
}
