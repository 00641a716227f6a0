/*
 * On Awake, finds the camera for this object's x position and, when both exist, replaces its
 * Skybox material with the assigned one.
 */
using UnityEngine;

public class EnvironmentSetup : MonoBehaviour
{
    public Material skyboxMaterial;

    private Camera cam;

    public void Awake()
    {
        cam = CameraController.Get().GetCameraForPos(transform.position.x);
        cam.TryGetComponent(out Skybox skybox);
        if(skybox != null && skyboxMaterial != null)
        {
            skybox.material = skyboxMaterial;
        }
    }
}
