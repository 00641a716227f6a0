/*
 * Links a camera to the LightingFeedbackManager on the same side of x = 0, and plays that
 * manager's activate or deactivate feedback as the player moves into or out of this camera's half.
 * Awake registers the camera and picks the manager; in play mode, Start darkens a half the player
 * is not in, and Update reacts only to changes. The debug lightBothWorlds flag turns off both of
 * those steps.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

/// <summary>
/// Attach to a camera. Placing objects with CameraLighting attached
/// to a camera will cause them to respond to puzzle feedbacks,
/// active in respective worlds.
/// </summary>
[ExecuteInEditMode]
public class CameraLighting : MonoBehaviour
{
    LightingFeedbackManager lighting;
    bool isPlayerCamera;
    /// <summary>
    /// Also runs in edit mode because of ExecuteInEditMode; the first manager whose x sign matches
    /// this camera's is chosen, and later ones are skipped.
    /// </summary>
    public void Awake()
    {
        CameraLightingManager.Get().AddCamera(this);
        
        // Get lighting manager spawning in this camera
        LightingFeedbackManager[] candidateLightings = FindObjectsOfType<LightingFeedbackManager>();
        foreach (LightingFeedbackManager l in candidateLightings)
        {
            if (lighting != null)
            { 
                break;
            }

            if (MathUtil.SameSign(l.transform.position.x, transform.position.x))
            {
                lighting = l;
            }
        }
    }

    public void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        
        isPlayerCamera = GetIsActiveCameraStatus();
        if (!isPlayerCamera && !GameManager.Get().debug.lightBothWorlds)
        {
            StartCoroutine(PerformStartupFeedback());
        }
    }

    /// <summary>
    /// Plays the deactivate feedback, waits one frame, then skips it to its end state, so the half
    /// reaches its dark state right away.
    /// </summary>
    private IEnumerator PerformStartupFeedback()
    {

        lighting.deactivateFeedback.PlayFeedbacks();
        yield return null;
        lighting.deactivateFeedback.SkipToTheEnd();
    }

    public void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        
        if (GameManager.Get().debug.lightBothWorlds)
        {
            return;
        }
        
        // Feedback plays only when the status flips, not every frame.
        bool newIsActive = GetIsActiveCameraStatus();
        if (newIsActive && !isPlayerCamera)
        {
            isPlayerCamera = true;
            lighting.activateFeedback.PlayFeedbacks();
        }
        else if (!newIsActive && isPlayerCamera)
        {
            isPlayerCamera = false;
            lighting.deactivateFeedback.PlayFeedbacks();
        }
    }

    private bool GetIsActiveCameraStatus()
    {
        Player player = Player.TryGet();
        // False when there is no player, so both halves count as inactive then.
        return player != null && MathUtil.SameSign(player.transform.position.x, transform.position.x);
    }

    /// <summary>
    /// Turns on every light in the linked manager and its inactive volume; HideLightsForCamera
    /// turns the same set off.
    /// </summary>
    public void ShowLightsForCamera()
    {
        foreach (Light light in lighting.lights)
        {
            light.enabled = true;
        }
        lighting.inactiveVolume.enabled = true;
    }
    
    public void HideLightsForCamera()
    {
        foreach (Light light in lighting.lights)
        {
            light.enabled = false;
        }
        lighting.inactiveVolume.enabled = false;
    }
}
