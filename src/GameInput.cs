/// <summary>
/// Hand-written part of the game's input class: the control schemes and gamepad types that the
/// rest of the code switches on. Every keyboard-and-mouse name is the one scheme MouseKb.
/// </summary>
public partial class GameInput {
  public enum Scheme {
    MouseKb = 0,
    Gamepad = 1,
    KeyboardMouse = MouseKb,
    KeyboardAndMouse = MouseKb,
    Keyboard = MouseKb,
    KeyboardLeft = MouseKb,
    Mouse = MouseKb,
  }

  public enum GamepadType {
    XBox,
    DualShock,
    DualSense,
    Switch,
  }
}
