/*
 * Debug toggle that cycles the edge-detection post effect in a child Volume through preset looks
 * each time the DebugOutlineEffect input action is pressed.
 */
using UnityEngine;
using UnityEngine.Rendering;
using SCPE;

public class DebugOutlineEffect : MonoBehaviour
{
    private struct OutlineSettings
    {
        public EdgeDetection.EdgeDetectMode mode;
        public float opacity;
        public int width;
    }

    /// <summary>
    /// Starts at -1 so the first press selects entry 0; with two entries, presses go 0, 1, 0, 1.
    /// </summary>
    private int _settingsIndex = -1;
    private readonly OutlineSettings[] settings = new OutlineSettings[]
    {
        new OutlineSettings
        {
            mode = EdgeDetection.EdgeDetectMode.SobelColor,
            opacity = 0.2f,
            width = 1,
        },
        new OutlineSettings
        {
            mode = EdgeDetection.EdgeDetectMode.NormalsAndDepth,
            opacity = 0.5f,
            width = 1,
        },
    };

	private Volume _volume;
    private EdgeDetection _edgeDetection;

    protected void Start()
    {
        _volume = GetComponentInChildren<Volume>();
        _volume.profile.TryGet(out _edgeDetection);
    }

    protected void Update()
    {
        if (GameManager.Get().input.GetAction("DebugOutlineEffect").WasPressedThisFrame())
        {
            // The override flags must be set for the volume to apply these values instead of the
            // profile's own.
            _edgeDetection.mode.overrideState = true;
            _edgeDetection.edgeOpacity.overrideState = true;
            _edgeDetection.edgeSize.overrideState = true;

            _settingsIndex++;
            _settingsIndex %= settings.Length;

            _edgeDetection.mode.value = settings[_settingsIndex].mode;
            _edgeDetection.edgeOpacity.value = settings[_settingsIndex].opacity;
            _edgeDetection.edgeSize.value = settings[_settingsIndex].width;
        }
    }
}
