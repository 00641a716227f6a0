using UnityEngine;

// this must be added *after* any gameplayTime MonoBehaviours, so its execution order is last
public class UnscaledTimeShaderHelper : MonoBehaviour {
    protected void Update() {
        // Publishes real time that ignores Time.timeScale, so shaders keep animating while the
        // game is paused.
        Shader.SetGlobalFloat("_UnscaledTime", Time.unscaledTime);
    }
}
