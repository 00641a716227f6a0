using System.Collections;
using UnityEngine;
using SCPE; // library that holds unity Custom Post FX
using UnityEngine.Rendering;

public class ScreenBlur : MonoBehaviour
{
    public Volume globalVolume;
    public float blurAmount;
    public float blurDuration;

    private Blur blurEffect;

    public void Awake()
    {
        // If the profile has no Blur override, blurEffect stays null and Blur or Unblur will fail.
        globalVolume.profile.TryGet<Blur>(out blurEffect);
    }

    /// <summary>
    /// Blur and Unblur each stop a fade still running from the other, so the last call wins.
    /// </summary>
    public void Blur()
    {
        StopAllCoroutines();
        StartCoroutine(_blurScreen(blurDuration));
    }

    public void Unblur()
    {
        StopAllCoroutines();
        StartCoroutine(_unblurScreen(blurDuration));
    }

    private IEnumerator _blurScreen(float duration)
    {
        blurEffect.amount.overrideState = true;
        blurEffect.amount.value = 0;
        var elapsed = 0f;
        while (elapsed < duration)
        {
            // Unscaled time keeps the blur animating while the game is paused with a zero time
            // scale.
            elapsed += Time.unscaledDeltaTime;
            blurEffect.amount.value = blurAmount * (elapsed / duration);
            yield return new WaitForSecondsRealtime(0);//wait for on frame is over
        }
        // Snaps to the exact target since the last step can overshoot or fall short.
        blurEffect.amount.value = blurAmount;

        yield break;
    }

    private IEnumerator _unblurScreen(float duration)
    {
        blurEffect.amount.overrideState = true;
        blurEffect.amount.value = blurAmount;
        var elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            blurEffect.amount.value = blurAmount - blurAmount * (elapsed / duration);
            yield return new WaitForSecondsRealtime(0);//wait for on frame is over
        }
        blurEffect.amount.value = 0;
        // Turning the override off hands the blur amount back to the profile's default.
        blurEffect.amount.overrideState = false;

        yield break;
    }
}
