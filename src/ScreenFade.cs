/*
 * Plays fade-out and fade-in feedback sequences and lets callers wait on them as coroutines. Awake
 * finds the color and alpha feedbacks, so StartFadeOut can override color and duration per call
 * and otherwise uses the values captured at startup. A shared flag marks a fade in progress, and
 * each fade coroutine waits until OnFadeComplete clears it.
 */
using System;
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class ScreenFade : MonoBehaviour
{
    public MMF_Player fadeOut;
    public MMF_Player fadeIn;

    private Action _onFadeComplete;
    private bool _playingFade;
    private MMF_Image _fadeOutColorFeedback;
    private MMF_ImageAlpha _fadeOutAlphaFeedback;
    private MMF_Image _fadeInColorFeedback;

    private Color _defaultFadeColor;
    private float _defaultFadeDuration;

    private void Awake()
    {
        foreach (var f in fadeOut.FeedbacksList)
        {
            if (f is MMF_Image colorFb)
            {
                _fadeOutColorFeedback = colorFb;
                _defaultFadeColor = colorFb.InstantColor;
            }
            else if (f is MMF_ImageAlpha alphaFb)
            {
                _fadeOutAlphaFeedback = alphaFb;
                _defaultFadeDuration = alphaFb.FeedbackDuration;
            }
        }

        foreach (var f in fadeIn.FeedbacksList)
        {
            if (f is MMF_Image colorFb)
            {
                _fadeInColorFeedback = colorFb;
            }
        }
    }

    public Coroutine StartFadeOut(Color? color, float? duration)
    {
        // Fade-in gets the same color, so it reveals the screen from the color it faded to;
        // duration applies only to fade-out.
        _fadeOutColorFeedback.InstantColor = color ?? _defaultFadeColor;
        _fadeOutAlphaFeedback.FeedbackDuration = duration ?? _defaultFadeDuration;
        _fadeInColorFeedback.InstantColor = color ?? _defaultFadeColor;
        return StartCoroutine(FadeOutCoro());
    }

    public Coroutine StartFadeIn()
    {
        return StartCoroutine(FadeInCoro());
    }

    private IEnumerator FadeOutCoro()
    {
        // Starting a fade while another is playing throws inside the coroutine.
        if (_playingFade) throw new Exception("FadeOutCoro called during fade");
        _playingFade = true;
        
        fadeOut.PlayFeedbacks();

        // The do-while yields at least one frame before it checks the flag.
        do
        {
            yield return null;
        } while (_playingFade);
    }

    private IEnumerator FadeInCoro()
    {
        if (_playingFade) throw new Exception("FadeInCoro called during fade");
        _playingFade = true;
        
        fadeIn.PlayFeedbacks();

        do
        {
            yield return null;
        } while (_playingFade);
    }

    public void OnFadeComplete()
    {
        _playingFade = false;
        _onFadeComplete?.Invoke();
    }
}
