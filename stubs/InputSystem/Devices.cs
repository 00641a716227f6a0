// Stand-in for the Input System's devices and controls: InputDevice, InputControl<T>, Pointer, Mouse (always
// present), Gamepad (null until InputTest connects one), DualShockGamepad, DualSenseGamepadHID, ButtonControl and
// Vector2Control. Their state is set by InputTest and applied at the start of a frame.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice { }

    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        internal bool pressed;
        internal int pressedFrame = -1, releasedFrame = -1;

        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;
        public override float ReadValue() => pressed ? 1f : 0f;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }

    public class DualSenseGamepadHID : DualShockGamepad { }
}
