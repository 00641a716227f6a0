/*
 * Shows the version and scene name, and a frame rate averaged over half-second windows.
 */
using TMPro;
using UnityEngine;

public class BuildOverlay : MonoBehaviour {
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI sceneText;
    public TextMeshProUGUI fpsText;

    public void Start() {
        timeleft = updateInterval;
    }

    public void Update() {
        // Accumulate every frame but recalc only at updateInterval
        timeleft -= Time.deltaTime;
        // Summing timeScale/deltaTime per frame and dividing by the frame count gives the mean
        // rate. For example, 30 frames of 1/60 s at timeScale 1 sum to 1800, which shows as 60
        // FPS.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // frames was just incremented, so it is at least 1 when divided.
        if (timeleft <= 0.0) {
            fps = accum / frames;
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;

            fpsText.text = $"{fps} FPS";
        }
    }

    public void SetVersion(string v) {
        versionText.text = v;
    }

    public void SetScene(string level) {
        sceneText.text = level;
    }

    float updateInterval = 0.5f;

    float accum;
    int frames;
    float timeleft; // Time left in the current accumulating period
    float fps;
}
