/*
 * Drives a post-processing volume's saturation and scanline effects from two feedback players that
 * activate and deactivate the lighting. While either player runs, Update maps the externally set
 * progress fields onto the effects. When one player completes, the event handler snaps saturation
 * to that player's end state and clears the scanlines. Only in play mode does OnEnable fetch the
 * effect overrides, put the lens distortion shaker and both players on one shared channel, and
 * record the bound lights' current intensity and shadow strength as remap targets.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using MoreMountains.Feedbacks;
using MoreMountains.FeedbacksForThirdParty;
using SCPE;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class LightingFeedbackManager : MonoBehaviour
{
    [Header("Objects")]
    public Volume inactiveVolume;
    [Header("Feedbacks")]
    public MMF_Player activateFeedback;
    public MMF_Player deactivateFeedback;
    [Header("Controls")]
    public float inactiveSaturationTarget = -40.0f;
    /// <summary>
    /// Read each frame while a player runs; 0 maps to the full inactive saturation and 1 to none.
    /// </summary>
    [System.NonSerialized] public float feedbackLinearProgress = 0.0f;
    /// <summary>
    /// Drives scanline intensity at half its value, so 1 gives 0.5.
    /// </summary>
    [System.NonSerialized] public float feedbackInOutProgress = 0.0f;
    
    // Effects
    private ColorAdjustments colorAdjustmentEffect;
    private Scanlines scanlinesEffect;
    public Light[] lights { get; private set; }
    
    protected void Awake()
    {
        lights = GetComponentsInChildren<Light>();
    }


    protected void OnEnable()
    {
        // In edit mode no event registration or feedback setup happens.
        if (!Application.isPlaying) return;
        
        MMFeedbacksEvent.Register(OnMMFeedbacksEvent);

        // Get effect objects in system
        inactiveVolume.profile.TryGet(out colorAdjustmentEffect);
        inactiveVolume.profile.TryGet(out scanlinesEffect);
        // Saturation is written every frame, so its override must be on for the volume to apply
        // it.
        colorAdjustmentEffect.saturation.overrideState = true;
        
        // Setup feedback channels
        int channel = FeedbackChannelIncrementer.GetAvailableChannel();
        inactiveVolume.GetComponent<MMLensDistortionShaker_URP>().Channel = channel;
        activateFeedback.GetComponent<MMF_Player>().GetFeedbackOfType<MMF_LensDistortion_URP>().Channel = channel;
        deactivateFeedback.GetComponent<MMF_Player>().GetFeedbackOfType<MMF_LensDistortion_URP>().Channel = channel;
        
        // Set feedback default values
        var lightFeedbackOn = activateFeedback.GetComponent<MMF_Player>().GetFeedbackOfType<MMF_Light>();
        var lightFeedbackOff = deactivateFeedback.GetComponent<MMF_Player>().GetFeedbackOfType<MMF_Light>();
        // Maps curve value 1 to the light's intensity and shadow strength as they were at enable,
        // so the feedbacks animate relative to the scene's own settings.
        lightFeedbackOn.RemapIntensityOne = lightFeedbackOn.BoundLight.intensity;
        lightFeedbackOff.RemapIntensityOne = lightFeedbackOff.BoundLight.intensity;
        lightFeedbackOn.RemapShadowStrengthOne = lightFeedbackOn.BoundLight.shadowStrength;
        lightFeedbackOff.RemapShadowStrengthOne = lightFeedbackOff.BoundLight.shadowStrength;
    }

    protected void OnDisable()
    {
        if (!Application.isPlaying) return;
        
        MMFeedbacksEvent.Unregister(OnMMFeedbacksEvent);
    }

    
    public void OnMMFeedbacksEvent(MMFeedbacks source, MMFeedbacksEvent.EventTypes type)
    {
        // The event registration is global, so events from any other player are ignored.
        if (source != activateFeedback && source != deactivateFeedback) return;
        if (type == MMFeedbacksEvent.EventTypes.Complete)
        {
            // On completion, activate ends at saturation 0 (full colour) and deactivate ends at
            // inactiveSaturationTarget, e.g. -40.
            int activating = source == activateFeedback ? 1 : 0;
            SetSaturation(activating);
            SetScanLines(0.0f);
        }
    }

    public void Update()
    {
        // When neither player runs, the effects keep the values set on completion.
        if (!activateFeedback.IsPlaying && !deactivateFeedback.IsPlaying)
        {
            return;            
        }

        // While a player skips to its end, progress is not applied; the Complete event sets the
        // final state instead.
        if (activateFeedback.SkippingToTheEnd || deactivateFeedback.SkippingToTheEnd)
        {
            return;            
        }
        
        SetSaturation(feedbackLinearProgress);
        SetScanLines(feedbackInOutProgress);
    }

    private void SetSaturation(float val)
    {
        // Example: target -40 and progress 0.25 give (1 - 0.25) * -40 = -30.
        colorAdjustmentEffect.saturation.value = (1-val)*inactiveSaturationTarget;
    }

    private void SetScanLines(float val)
    {
        scanlinesEffect.intensity.value = val * 0.5f;
    }
}
