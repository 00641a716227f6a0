// Stand-in for the Input System's action types (UnityEngine.InputSystem): InputActionAsset, InputActionMap,
// InputAction and InputValue. The asset is a ScriptableObject loaded from JSON (Resources/Input/GameInput.json);
// action state is set by InputTest and applied at the start of each frame by InputRuntime.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>The project's input-actions asset: action maps and control scheme names, from JSON.</summary>
    public class InputActionAsset : ScriptableObject, ISerializationCallbackReceiver
    {
        public List<InputActionMap> maps = new List<InputActionMap>();
        /// <summary>Scheme names, first one is the default ("Keyboard&amp;Mouse").</summary>
        public List<string> controlSchemes = new List<string>();

        [NonSerialized] private bool _linked;

        public void OnBeforeSerialize() { }
        public void OnAfterDeserialize() { _linked = false; Link(); }

        /// <summary>Sets the back-references (action -> map -> asset) and registers the asset for InputTest.</summary>
        internal void Link()
        {
            if (_linked) return;
            _linked = true;
            if (maps == null) maps = new List<InputActionMap>();
            if (controlSchemes == null) controlSchemes = new List<string>();
            foreach (var map in maps)
            {
                map.asset = this;
                if (map.actions == null) map.actions = new List<InputAction>();
                foreach (var action in map.actions) action.map = map;
            }
            InputRuntime.Register(this);
        }

        public InputActionMap FindActionMap(string nameOrId)
        {
            Link();
            foreach (var map in maps)
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return map;
            return null;
        }

        /// <summary>"Map/Action" or "Action" (first map that has it).</summary>
        public InputAction FindAction(string actionNameOrId)
        {
            Link();
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                return FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            foreach (var map in maps)
            {
                var action = map.FindAction(actionNameOrId);
                if (action != null) return action;
            }
            return null;
        }

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
    }

    /// <summary>A named group of actions enabled and disabled together.</summary>
    [Serializable]
    public class InputActionMap
    {
        public string name;
        public List<InputAction> actions = new List<InputAction>();

        [NonSerialized] internal InputActionAsset asset;
        [NonSerialized] private bool _enabled;

        public bool enabled => _enabled;

        public InputAction FindAction(string actionNameOrId)
        {
            foreach (var action in actions)
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return action;
            return null;
        }

        public void Enable()
        {
            if (_enabled) return;
            _enabled = true;
            // Like the real system's initial state check: a value already held is reported next frame.
            foreach (var action in actions)
                if (action.isValue && !action.IsZero) action.initialCheck = true;
        }

        public void Disable()
        {
            if (!_enabled) return;
            _enabled = false;
            // Disabling cancels value actions in progress; "Send Messages" reports that as a zero value.
            foreach (var action in actions)
            {
                action.initialCheck = false;
                if (action.isValue && !action.IsZero) InputRuntime.SendMessages(action, new Vector2(0, 0));
            }
        }
    }

    /// <summary>One action. Device state lives here; reads are zero/false while its map is disabled.</summary>
    [Serializable]
    public class InputAction
    {
        public string name;
        /// <summary>"Button" (message on press only) or "Value" (message on every change, including to zero).</summary>
        public string type = "Button";
        /// <summary>Device controls that also drive this action, e.g. "&lt;Mouse&gt;/position", "&lt;Mouse&gt;/leftButton".</summary>
        public List<string> bindings = new List<string>();

        [NonSerialized] internal InputActionMap map;
        [NonSerialized] internal Vector2 value;
        [NonSerialized] internal int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;
        [NonSerialized] internal bool initialCheck;

        internal const float PressPoint = 0.5f;
        internal bool isValue => string.Equals(type, "Value", StringComparison.OrdinalIgnoreCase);
        internal bool IsZero => value.x == 0 && value.y == 0;
        internal bool RawPressed => Magnitude(value) >= PressPoint;
        internal static float Magnitude(Vector2 v) => (float)Math.Sqrt(v.x * v.x + v.y * v.y);

        public bool enabled => map != null && map.enabled;

        public bool IsPressed() => enabled && RawPressed;
        public bool WasPressedThisFrame() => enabled && pressedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => enabled && performedFrame == Time.frameCount;

        public TValue ReadValue<TValue>() where TValue : struct =>
            InputValue.Convert<TValue>(enabled ? value : new Vector2(0, 0), name);
    }

    /// <summary>The argument of an "On&lt;Action&gt;" message: a snapshot of the action's value.</summary>
    public class InputValue
    {
        private readonly Vector2 _value;
        internal InputValue(Vector2 value) { _value = value; }

        public TValue Get<TValue>() where TValue : struct => Convert<TValue>(_value, null);
        public bool isPressed => InputAction.Magnitude(_value) >= InputAction.PressPoint;

        internal static TValue Convert<TValue>(Vector2 v, string actionName) where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)v.x;
            throw new InvalidOperationException($"Cannot read value of type {typeof(TValue).Name} from action {actionName}");
        }
    }
}
