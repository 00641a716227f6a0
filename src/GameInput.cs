/// <summary>
/// Hand-written part of the game's input class: the control schemes and gamepad types that the
/// rest of the code switches on.
/// </summary>
public partial class GameInput {
  public enum Scheme {
    MouseKb = 0,
    Gamepad = 1,
  }

  public enum GamepadType {
    XBox,
    DualShock,
    DualSense,
    Switch,
  }
}
