// Stand-in for the input library's interactive rebinding: the next button pressed becomes a binding's override.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// The library's bindingIndex defaults to -1, letting the operation choose; here it is
        /// required and Start rejects one out of range.
        /// </summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex) => new RebindingOperation(action, bindingIndex);

        public sealed class RebindingOperation : IDisposable
        {
            readonly int bindingIndex;
            // One canceling control, as the library keeps: a second WithCancelingThrough replaces the first.
            string cancelPath;
            readonly List<string> excludedPaths = new List<string>();
            float wait, matchedAt;
            Action<RebindingOperation> onComplete, onCancel;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; this.bindingIndex = bindingIndex; }

            public InputAction action { get; }
            public InputControl selectedControl { get; private set; }

            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation WithControlsExcluding(string path) { excludedPaths.Add(path); return this; }
            public RebindingOperation OnMatchWaitForAnother(float seconds) { wait = seconds; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (action.enabled) throw new InvalidOperationException($"Cannot rebind action '{action.name}' while it is enabled");
                if (bindingIndex < 0 || bindingIndex >= action.bindingArray.Length) throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{action.name}' has no binding {bindingIndex}");
                selectedControl = null;
                if (!InputRuntime.rebinds.Contains(this)) InputRuntime.rebinds.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (InputRuntime.rebinds.Remove(this)) Call(onCancel);
            }

            public void Dispose() => InputRuntime.rebinds.Remove(this);

            // Each frame after Start: the canceling control cancels; otherwise the first button pressed, not excluded, is kept and,
            // once the wait is over, becomes the binding's override path.
            internal void Update()
            {
                // Only buttons pressed this frame can match here; the library also takes other
                // actuated controls, such as stick axes.
                foreach (var button in InputRuntime.Buttons().Where(b => b.wasPressedThisFrame).ToList())
                {
                    if (cancelPath != null && InputRuntime.Find(cancelPath) == button) { Cancel(); return; }
                    // Here an excluded path drops only the control Find returns; the library
                    // matches it as a pattern.
                    if (excludedPaths.Any(p => InputRuntime.Find(p) == button)) continue;
                    if (selectedControl == null) { selectedControl = button; matchedAt = Time.realtimeSinceStartup; }
                }
                if (selectedControl == null || Time.realtimeSinceStartup < matchedAt + wait) return;
                InputRuntime.rebinds.Remove(this);
                action.bindingArray[bindingIndex].overridePath = selectedControl.bindingPath;
                Call(onComplete);
            }

            void Call(Action<RebindingOperation> callback)
            {
                try { callback?.Invoke(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
