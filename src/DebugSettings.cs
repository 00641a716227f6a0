// Serializable data class for a json in dev\debug-settings.json
// which can be used to change some internal options for debugging.
public class DebugSettings
{
    public bool enabled;
    public bool noTutorials;
    public bool spinCam;
    public bool lightBothWorlds;
    public bool singleViewFollowPlayer;
    public CameraController.ViewportMode cameraViewportMode;
    public CameraController.ControlMode cameraControlMode;
    public bool disableMagnetRaySfx;
    public bool hidePlayerInfo;
    public Player.WASDPushMode wasdPushMode;

    /// <summary>
    /// Fields not set here take their type defaults.
    /// </summary>
    public static DebugSettings Default()
    {
        // Debug overrides stay off unless enabled is set.
        return new()
        {
            enabled = false,
            cameraControlMode = CameraController.ControlMode.Orbit,
            wasdPushMode = Player.WASDPushMode.AllowRelative,
        };
    }
}
