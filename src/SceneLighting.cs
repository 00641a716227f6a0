/*
 * Collects the child lights at Start and, in play mode, switches them off; the two public methods
 * then turn that whole collected set on or off.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneLighting : MonoBehaviour
{
    private Light[] lights;

    protected void Start()
    {
        lights = GetComponentsInChildren<Light>();
        if (Application.isPlaying)
        {
            disableSceneLights();
        }
    }


    public void enableSceneLights()
    {
        foreach (var light in lights)
        {
            light.enabled = true;
        }

    }

    public void disableSceneLights()
    {
        foreach (var light in lights)
        {
            light.enabled = false;
        }
    }
}
