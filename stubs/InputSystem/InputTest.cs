// Stand-in for the physical devices behind the Input System: InputTest is how tests and runs give input, and
// InputRuntime applies it at the start of the next frame (Engine.FrameStarted) and delivers the PlayerInput
// "Send Messages". Not a Unity API; all static state is cleared on Engine.Resetting.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.DualShock;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Input as a device would give it. Every call takes effect at the start of the next frame.
    /// Action names are "Action" or "Map/Action" of the loaded input-actions asset(s).
    /// </summary>
    public static class InputTest
    {
        public enum GamepadKind { Xbox, DualShock, DualSense }
        public enum MouseButton { Left, Right, Middle }

        public const string KeyboardMouse = "Keyboard&Mouse";
        public const string GamepadScheme = "Gamepad";

        /// <summary>The scheme whose device the next Press/Release/SetValue comes from.</summary>
        public static string scheme => InputRuntime.sourceScheme;

        /// <summary>Presses a button (an action's value becomes 1).</summary>
        public static void Press(string action) => QueueAction(action, new Vector2(1, 0), 1);
        /// <summary>Releases it (value 0).</summary>
        public static void Release(string action) => QueueAction(action, new Vector2(0, 0), 1);
        /// <summary>Press in the next frame, release in the frame after.</summary>
        public static void Tap(string action) { Press(action); QueueAction(action, new Vector2(0, 0), 2); }
        /// <summary>Sets a value action (Move, Navigate, Point, AimMouse, ScrollWheel, ...); zero releases it.</summary>
        public static void SetValue(string action, Vector2 value) => QueueAction(action, value, 1);

        /// <summary>
        /// Input now comes from this scheme's device ("Keyboard&amp;Mouse" or "Gamepad"). Next frame every PlayerInput
        /// switches to it, as the real one does when another scheme's device is used; "Gamepad" connects an Xbox-style
        /// pad if none is connected.
        /// </summary>
        public static void UseScheme(string controlScheme)
        {
            if (controlScheme == GamepadScheme && Gamepad.current == null) ConnectGamepad(GamepadKind.Xbox);
            InputRuntime.sourceScheme = controlScheme;
            InputRuntime.Queue(1, () => InputRuntime.SwitchSchemes(null, controlScheme));
        }

        /// <summary>Plugs in a pad now: Gamepad.current becomes it.</summary>
        public static void ConnectGamepad(GamepadKind kind = GamepadKind.Xbox)
        {
            Gamepad.current = kind switch
            {
                GamepadKind.DualSense => new DualSenseGamepadHID(),
                GamepadKind.DualShock => new DualShockGamepad(),
                _ => new Gamepad(),
            };
        }

        /// <summary>Unplugs the pad now; input falls back to Keyboard&amp;Mouse.</summary>
        public static void DisconnectGamepad()
        {
            Gamepad.current = null;
            if (InputRuntime.sourceScheme == GamepadScheme) UseScheme(KeyboardMouse);
        }

        /// <summary>
        /// Mouse button down next frame, up the frame after; also drives actions bound to that button
        /// (e.g. UI Click). Does not itself switch the scheme: the game does that on a mouse click.
        /// </summary>
        public static void ClickMouse(MouseButton button = MouseButton.Left)
        {
            InputRuntime.Queue(1, () => InputRuntime.SetMouseButton(button, true));
            InputRuntime.Queue(2, () => InputRuntime.SetMouseButton(button, false));
        }

        /// <summary>Moves the mouse (screen pixels) next frame; also drives actions bound to the position (Point, AimMouse).</summary>
        public static void MoveMouse(Vector2 position)
        {
            InputRuntime.Queue(1, () =>
            {
                Mouse.current.position.value = position;
                foreach (var a in InputRuntime.BoundTo("<Mouse>/position")) InputRuntime.Change(a, position, null);
            });
        }

        private static void QueueAction(string action, Vector2 value, int frames)
        {
            InputRuntime.Resolve(action, true); // unknown names throw now if an asset is loaded
            string source = InputRuntime.sourceScheme;
            InputRuntime.Queue(frames, () =>
            {
                foreach (var a in InputRuntime.Resolve(action, false)) InputRuntime.Change(a, value, source);
            });
        }
    }

    /// <summary>Frame-driven input state: loaded assets, enabled PlayerInputs, queued device changes.</summary>
    internal static class InputRuntime
    {
        private static readonly List<InputActionAsset> Assets = new List<InputActionAsset>();
        private static readonly List<PlayerInput> Players = new List<PlayerInput>();
        private static readonly List<(int due, Action apply)> Pending = new List<(int, Action)>();
        internal static string sourceScheme = InputTest.KeyboardMouse;

        static InputRuntime()
        {
            Engine.FrameStarted += OnFrameStarted;
            Engine.Resetting += Clear;
        }

        private static void Clear()
        {
            Assets.Clear();
            Players.Clear();
            Pending.Clear();
            sourceScheme = InputTest.KeyboardMouse;
            Mouse.current = new Mouse();
            Gamepad.current = null;
        }

        internal static void Register(InputActionAsset asset) { if (!Assets.Contains(asset)) Assets.Add(asset); }
        internal static void AddPlayerInput(PlayerInput p) { if (!Players.Contains(p)) Players.Add(p); }
        internal static void RemovePlayerInput(PlayerInput p) => Players.Remove(p);

        internal static void Queue(int frames, Action apply) => Pending.Add((Time.frameCount + frames, apply));

        private static void OnFrameStarted()
        {
            int frame = Time.frameCount;
            // Value actions that were held when their map got enabled report their value now.
            foreach (var asset in Assets.ToArray())
                foreach (var map in asset.maps)
                    foreach (var a in map.actions)
                        if (a.initialCheck)
                        {
                            a.initialCheck = false;
                            if (!a.enabled || a.IsZero) continue;
                            a.performedFrame = frame;
                            SendMessages(a, a.value);
                        }

            var due = new List<Action>();
            for (int i = 0; i < Pending.Count; i++)
                if (Pending[i].due <= frame) { due.Add(Pending[i].apply); Pending.RemoveAt(i); i--; }
            foreach (var apply in due) apply();
        }

        internal static List<InputAction> Resolve(string name, bool throwIfMissing)
        {
            var found = new List<InputAction>();
            foreach (var asset in Assets)
            {
                var a = asset.FindAction(name);
                if (a != null) found.Add(a);
            }
            if (found.Count == 0 && Assets.Count > 0)
            {
                if (throwIfMissing) throw new KeyNotFoundException($"InputTest: no input action named '{name}'");
                Console.Error.WriteLine($"InputTest: no input action named '{name}'");
            }
            return found;
        }

        internal static List<InputAction> BoundTo(string control)
        {
            var found = new List<InputAction>();
            foreach (var asset in Assets)
                foreach (var map in asset.maps)
                    foreach (var a in map.actions)
                        if (a.bindings != null && a.bindings.Contains(control)) found.Add(a);
            return found;
        }

        /// <summary>A device changed an action's value: record press/release frames, send messages if enabled.</summary>
        internal static void Change(InputAction a, Vector2 value, string scheme)
        {
            SwitchSchemes(a.map?.asset, scheme);
            int frame = Time.frameCount;
            bool wasPressed = a.RawPressed;
            bool changed = a.value.x != value.x || a.value.y != value.y;
            a.value = value;
            a.initialCheck = false;
            bool pressed = a.RawPressed;
            if (pressed && !wasPressed) a.pressedFrame = frame;
            if (!pressed && wasPressed) a.releasedFrame = frame;
            if (!a.enabled) return;

            if (a.isValue)
            {
                if (!changed) return;
                if (!a.IsZero) a.performedFrame = frame;
                SendMessages(a, value);
            }
            else if (pressed && !wasPressed)
            {
                a.performedFrame = frame;
                SendMessages(a, value);
            }
        }

        /// <summary>Input came from a device of this scheme: PlayerInputs on that asset (null = all) switch to it.</summary>
        internal static void SwitchSchemes(InputActionAsset asset, string scheme)
        {
            if (scheme == null) return;
            foreach (var p in Players.ToArray())
            {
                if (p == null || p.actions == null) continue;
                if (asset != null && !ReferenceEquals(p.actions, asset)) continue;
                if (p.currentControlScheme != scheme && p.actions.controlSchemes.Contains(scheme))
                    p.SwitchCurrentControlScheme(scheme);
            }
        }

        /// <summary>"Send Messages": On&lt;Action&gt;(InputValue) to the GameObject of every enabled PlayerInput on the action's asset.</summary>
        internal static void SendMessages(InputAction a, Vector2 value)
        {
            var asset = a.map?.asset;
            if (asset == null) return;
            foreach (var p in Players.ToArray())
            {
                if (p == null || !p.isActiveAndEnabled || !ReferenceEquals(p.actions, asset)) continue;
                p.gameObject.SendMessage("On" + a.name, new InputValue(value));
            }
        }

        internal static void SetMouseButton(InputTest.MouseButton button, bool down)
        {
            var mouse = Mouse.current;
            ButtonControl control = button switch
            {
                InputTest.MouseButton.Right => mouse.rightButton,
                InputTest.MouseButton.Middle => mouse.middleButton,
                _ => mouse.leftButton,
            };
            if (control.pressed == down) return;
            control.pressed = down;
            if (down) control.pressedFrame = Time.frameCount; else control.releasedFrame = Time.frameCount;
            string path = "<Mouse>/" + (button == InputTest.MouseButton.Right ? "rightButton"
                : button == InputTest.MouseButton.Middle ? "middleButton" : "leftButton");
            foreach (var a in BoundTo(path)) Change(a, new Vector2(down ? 1 : 0, 0), null);
        }
    }
}
