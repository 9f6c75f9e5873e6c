// Stand-in for the input library's devices and controls: keyboard, mouse and gamepad whose state the host sets.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl(InputDevice device, string name) { this.device = device; this.name = name; }
        public string name { get; }
        internal InputDevice device { get; }
        internal string bindingPath => $"<{device.layout}>/{name}";
    }

    public class InputDevice
    {
        internal readonly string layout;
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<ButtonControl> buttons = new List<ButtonControl>();

        internal InputDevice(string layout, string name) { this.layout = layout; this.name = name; }
        public string name { get; }

        public InputControl this[string path] => controls.TryGetValue(path, out var c) ? c : throw new KeyNotFoundException($"Cannot find control '{path}' as child of '{name}'");

        internal ButtonControl Button(string name) => (ButtonControl)controls[name];
        internal ButtonControl AddButton(string name)
        {
            var b = new ButtonControl(this, name);
            buttons.Add(b);
            return (ButtonControl)(controls[name] = b);
        }
        internal Vector2Control AddVector(string name) => (Vector2Control)(controls[name] = new Vector2Control(this, name));
        internal void AddStick(string name)
        {
            var s = new StickControl(this, name);
            controls[name] = s;
            s.up = AddButton(name + "/up"); s.down = AddButton(name + "/down");
            s.left = AddButton(name + "/left"); s.right = AddButton(name + "/right");
        }

        internal virtual void Update(int frame)
        {
            foreach (var b in buttons) b.Update(frame);
        }
        internal virtual void Clear()
        {
            foreach (var b in buttons) b.held = b.tap = b.tapped = b.down = false;
        }
    }

    public class Keyboard : InputDevice
    {
        const string Names = "space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals "
            + "leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu escape leftArrow rightArrow upArrow downArrow "
            + "backspace pageDown pageUp home end insert delete capsLock numLock printScreen scrollLock pause "
            + "numpadEnter numpadDivide numpadMultiply numpadPlus numpadMinus numpadPeriod numpadEquals";

        internal Keyboard() : base("Keyboard", "Keyboard")
        {
            // No combined shift, ctrl or alt key exists, so "<Keyboard>/shift" finds nothing here,
            // while the library has those keys.
            foreach (var n in Names.Split(' ')) AddButton(n);
            for (char c = 'a'; c <= 'z'; c++) AddButton(c.ToString());
            // A digit key is found as both "1" and "digit1", but its own name is "digit1", while
            // the library names that key "1".
            for (int i = 0; i <= 9; i++) controls[i.ToString()] = AddButton("digit" + i);
            for (int i = 0; i <= 9; i++) AddButton("numpad" + i);
            for (int i = 1; i <= 12; i++) AddButton("f" + i);
        }

        public static Keyboard current => InputRuntime.keyboard;
        public ButtonControl spaceKey => Button("space");
        public ButtonControl leftArrowKey => Button("leftArrow");
        public ButtonControl rightArrowKey => Button("rightArrow");
        public ButtonControl f5Key => Button("f5");
        public ButtonControl rKey => Button("r");
        public ButtonControl leftShiftKey => Button("leftShift");
        public ButtonControl rightShiftKey => Button("rightShift");
    }

    public class Mouse : InputDevice
    {
        internal Vector2 pendingDelta, pendingScroll;
        internal Vector2? pendingPosition;

        internal Mouse() : base("Mouse", "Mouse")
        {
            leftButton = AddButton("leftButton");
            rightButton = AddButton("rightButton");
            middleButton = AddButton("middleButton");
            position = AddVector("position");
            delta = AddVector("delta");
            scroll = AddVector("scroll");
        }

        public static Mouse current => InputRuntime.mouse;
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }

        internal override void Update(int frame)
        {
            base.Update(frame);
            delta.value = pendingDelta;
            scroll.value = pendingScroll;
            // Position also moves by the pending delta here, while in the library the device sets
            // position and delta separately.
            position.value = (pendingPosition ?? position.value) + pendingDelta;
            pendingDelta = pendingScroll = Vector2.zero;
            pendingPosition = null;
        }
        internal override void Clear()
        {
            base.Clear();
            pendingDelta = pendingScroll = delta.value = scroll.value = position.value = Vector2.zero;
            pendingPosition = null;
        }
    }

    public class Gamepad : InputDevice
    {
        const string Names = "buttonSouth buttonEast buttonWest buttonNorth start select leftShoulder rightShoulder leftTrigger rightTrigger leftStickPress rightStickPress";

        internal Gamepad(string name) : base("Gamepad", name)
        {
            foreach (var n in Names.Split(' ')) AddButton(n);
            AddStick("dpad");
            AddStick("leftStick");
            AddStick("rightStick");
        }

        public static Gamepad current => InputRuntime.gamepad;
    }

    // The devices and the per-frame update: devices first, then the enabled actions, then interactive rebinds.
    static class InputRuntime
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        internal static Gamepad gamepad;
        internal static int frame;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        static InputRuntime() { Engine.BeforeFrame += Frame; }

        static void Frame()
        {
            frame++;
            keyboard.Update(frame);
            mouse.Update(frame);
            gamepad?.Update(frame);
            foreach (var a in enabledActions.ToArray()) if (a.enabled) a.Update();
            foreach (var r in rebinds.ToArray()) r.Update();
        }

        internal static IEnumerable<ButtonControl> Buttons()
        {
            foreach (var b in keyboard.buttons) yield return b;
            foreach (var b in mouse.buttons) yield return b;
            if (gamepad != null) foreach (var b in gamepad.buttons) yield return b;
        }

        // "<Keyboard>/space", "<Gamepad>/dpad/up", or a bare name looked up on the keyboard, the mouse, then the gamepad.
        internal static InputControl Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            InputControl c = null;
            if (path.StartsWith("<"))
            {
                int close = path.IndexOf(">/", StringComparison.Ordinal);
                if (close < 0) return null;
                var layout = path.Substring(1, close - 1);
                // Only the Keyboard, Mouse and Gamepad layouts are known, so a binding to a base
                // layout such as "<Pointer>/position", which the library matches on the mouse,
                // finds nothing here.
                InputDevice device = layout.Equals("Keyboard", StringComparison.OrdinalIgnoreCase) ? keyboard
                    : layout.Equals("Mouse", StringComparison.OrdinalIgnoreCase) ? mouse
                    : layout.Equals("Gamepad", StringComparison.OrdinalIgnoreCase) ? gamepad : (InputDevice)null;
                device?.controls.TryGetValue(path.Substring(close + 2), out c);
                return c;
            }
            if (keyboard.controls.TryGetValue(path, out c) || mouse.controls.TryGetValue(path, out c)) return c;
            gamepad?.controls.TryGetValue(path, out c);
            return c;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool held, tap, tapped, down;
        internal int pressedFrame = -1, releasedFrame = -1;

        internal ButtonControl(InputDevice device, string name) : base(device, name) { }

        public bool isPressed => down;
        public bool wasPressedThisFrame => pressedFrame == InputRuntime.frame;
        public bool wasReleasedThisFrame => releasedFrame == InputRuntime.frame;
        /// <summary>
        /// A button reads only 0 or 1, so gamepad triggers are digital here, while in the library a
        /// trigger reads values in between and counts as pressed from its press point.
        /// </summary>
        public float ReadValue() => down ? 1f : 0f;

        // A tap on a key still down from the previous tap is a release and a new press between the two frames.
        internal void Update(int frame)
        {
            bool now = held || tap, again = tap && tapped;
            if (now && (!down || again)) pressedFrame = frame;
            if (down && (!now || again)) releasedFrame = frame;
            tapped = tap && !held;
            tap = false;
            down = now;
        }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        internal Vector2Control(InputDevice device, string name) : base(device, name) { }
        public virtual Vector2 ReadValue() => value;
    }

    class StickControl : Vector2Control
    {
        internal ButtonControl up, down, left, right;
        internal StickControl(InputDevice device, string name) : base(device, name) { }
        /// <summary>
        /// Built from four direction buttons, the stick gives only the eight digital directions at
        /// length 1, while a library stick also reads analog positions in between.
        /// </summary>
        public override Vector2 ReadValue() => Vector2.ClampMagnitude(new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue()), 1f);
    }
}
