/*
 * Plays music either on one solo source or on two dual sources that run together while one is
 * muted, crossfading between them when the world half changes. Per-clip volumes come by reflection
 * from float fields of the Music asset, looked up by clip name. An overall mix scale is sent to
 * the mixer as attenuation.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviourPersistentSingleton<MusicManager> {
    public AudioMixer mixer;
    public string mixerAttenuationParam;
    public AudioSource sourceSolo;
    public AudioSource sourceDualA;
    public AudioSource sourceDualB;
    public Music musicAssets;

    const float MinAttenuation = -38f;
    const float MaxAttenuation = -14f;

    /// <summary>
    /// Keys are float field names passed through StringUtil.StripSuffix with "Volume". GetVolume
    /// indexes this by clip name, so a clip without a matching field throws KeyNotFoundException.
    /// </summary>
    readonly Dictionary<string, FieldInfo> _volumes = new Dictionary<string, FieldInfo>();
    float _mixScale = 1f;

    void Start() {
        foreach (var field in musicAssets.GetType().GetFields()) {
            if (field.FieldType == typeof(float)) {
                _volumes[StringUtil.StripSuffix(field.Name, "Volume")] = field;
            }
        }

        // GetVolume relies on _volumes being filled here, so Start must run before any Play call.
        ApplyMixScale();
    }

    public void PlaySolo(AudioClip clip) {
        sourceDualA.Stop();
        sourceDualB.Stop();

        // The same clip already playing is left alone rather than restarted.
        if (sourceSolo.clip == clip && sourceSolo.isPlaying) {
            return;
        }

        if (clip == null) {
            sourceSolo.Stop();
            return;
        }

        sourceSolo.clip = clip;
        sourceSolo.volume = GetVolume(clip);
        sourceSolo.Play();
    }

    public void PlayDual(AudioClip clipA, AudioClip clipB, WorldHalf startHalf) {
        sourceSolo.Stop();
        // A crossfade still running from SwapDual would otherwise carry on over the new tracks.
        _swapDualLerp = null;
        // Both tracks start playing together and only their volumes decide which one is heard, so
        // switching halves keeps them aligned in time.
        sourceDualA.clip = clipA;
        sourceDualB.clip = clipB;
        _currentWorldHalf = startHalf;
        float vA = GetVolume(clipA);
        float vB = GetVolume(clipB);
        if (_currentWorldHalf == WorldHalf.Left) {
            sourceDualA.volume = vA;
            sourceDualB.volume = 0f;
        }
        else {
            sourceDualA.volume = 0f;
            sourceDualB.volume = vB;
        }
        sourceDualA.Play();
        sourceDualB.Play();
    }

    public void SwapDual() {
        _currentWorldHalf = _currentWorldHalf == WorldHalf.Left
            ? WorldHalf.Right
            : WorldHalf.Left;
        // Reversing a running crossfade keeps the volumes continuous. At lerp 0.3 toward Left, A
        // sits at InOutCubic(0.3). After the swap, lerp becomes 0.7 and A, now on the fading side,
        // gets InOutCubic(1 - 0.7), the same value.
        _swapDualLerp = _swapDualLerp != null
            ? 1f - _swapDualLerp.Value
            : 0f;
    }

    public void StopAll() {
        sourceSolo.Stop();
        sourceDualA.Stop();
        sourceDualB.Stop();
    }

    public void SetMixScale(float scale) {
        _mixScale = Mathf.Clamp01(scale);
        ApplyMixScale();
    }

    const float SwapDualPeriod = 2f;
    WorldHalf _currentWorldHalf;
    /// <summary>
    /// Null when no crossfade runs; otherwise progress from 0 to 1 toward _currentWorldHalf.
    /// </summary>
    float? _swapDualLerp;

    void Update() {
        if (_swapDualLerp == null) {
            return;
        }

        // Unscaled time keeps the 2 second fade going while the game is paused or slowed. At 60
        // FPS, for example, each frame adds about 0.0083.
        float lerp = _swapDualLerp.Value + Time.unscaledDeltaTime / SwapDualPeriod;
        if (lerp > 1f) {
            lerp = 1f;
        }
        
        float volA = GetVolume(sourceDualA.clip);
        float volB = GetVolume(sourceDualB.clip);
        if (_currentWorldHalf == WorldHalf.Left) {
            sourceDualA.volume = Ease.InOutCubic(lerp) * volA;
            sourceDualB.volume = Ease.InOutCubic(1 - lerp) * volB;
        }
        else {
            sourceDualA.volume = Ease.InOutCubic(1 - lerp) * volA;
            sourceDualB.volume = Ease.InOutCubic(lerp) * volB;
        }

        // Cleared once 1 is reached, so Update stops touching the volumes.
        _swapDualLerp = lerp < 1f ? lerp : null;
    }

    void ApplyMixScale() {
        // The mixer parameter named by mixerAttenuationParam receives a value computed from the
        // clamped scale within the -38 to -14 range.
        float att = AudioUtil.ScaleToAttenuation(_mixScale, MinAttenuation, MaxAttenuation);
        mixer.SetFloat(mixerAttenuationParam, att);
    }
    
    float GetVolume(AudioClip clip) {
        return (float)_volumes[clip.name].GetValue(musicAssets);
    }
}
