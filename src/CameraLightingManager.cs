/*
 * Decides which lights each camera renders with, hooking the render pipeline's per-camera callback
 * in Start and unhooking it in OnDestroy. In play mode, each registered CameraLighting shows its
 * lights only while its own camera draws and hides them for every other camera. In edit mode it
 * instead turns off scene and feedback lights and re-enables one set chosen by lightingMode,
 * picking among the registered cameras by the sign of their x position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class CameraLightingManager : MonoBehaviourSingleton<CameraLightingManager>
{
    public LightingFeedbackManager defaultLightingPrefab;

    public SceneLightingMode lightingMode;
    public enum SceneLightingMode  { Scene, LeftWorld, RightWorld }

    private readonly List<CameraLighting> cameras = new();
    private SceneLighting sceneLighting;

    private void Start()
    {
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;

        if (!Application.isPlaying)
        {
            // Only looked up outside play mode, because only the scene-view path uses it.
            sceneLighting = FindObjectOfType<SceneLighting>();
        }
    }

    protected override void OnDestroy()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        base.OnDestroy();
    }

    public void AddCamera(CameraLighting camera)
    {
        cameras.Add(camera);
    }

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        // Cameras destroyed since they were added are dropped before any is touched.
        cameras.RemoveAll(c => c == null);
        if (!Application.isPlaying)
        {
            HandleSceneViewLighting();
            return;
        }

        // Cameras without a CameraLighting leave the lights as the previous camera set them.
        if (camera.GetComponent<CameraLighting>() == null)
            return;
        
        foreach (CameraLighting lighting in cameras)
        {
            if (lighting.GetComponent<Camera>() == camera)
            {
                lighting.ShowLightsForCamera();
            }
            else
            {
                lighting.HideLightsForCamera();
            }
        }
    }

    private void HandleSceneViewLighting()
    {
        sceneLighting.disableSceneLights();

        var lightingFeedbacks = FindObjectsOfType<LightingFeedbackManager>();
        foreach (var lightingFeedback in lightingFeedbacks)
        {
            foreach (var lightComponent in lightingFeedback.lights)
            {
                lightComponent.enabled = false;
            }
        }

        // A camera at exactly x = 0 counts as neither side, so either world mode then shows no
        // camera lights.
        CameraLighting leftCamera = cameras.Find(c => c.transform.position.x < 0f);
        CameraLighting rightCamera = cameras.Find(c => c.transform.position.x > 0f);

        switch (lightingMode)
        {
            case SceneLightingMode.Scene: sceneLighting.enableSceneLights(); break;
            case SceneLightingMode.LeftWorld: if (leftCamera != null) leftCamera.ShowLightsForCamera(); break;
            case SceneLightingMode.RightWorld: if (rightCamera != null) rightCamera.ShowLightsForCamera(); break;
        }
    }
}
