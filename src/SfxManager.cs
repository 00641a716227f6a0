/*
 * Plays sound effects from clips and volumes gathered by reflection from the Sfx asset. One-shots
 * go through a single source with a per-name debounce. Loops take a source from a fixed pool and
 * return a numeric handle used later to rescale or stop them. A loop can warm up on a secondary
 * source at the same pool index, whose volume ramps toward the target before the main source takes
 * over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

public class SfxManager : MonoBehaviourPersistentSingleton<SfxManager> {
    public AudioMixer mixer;
    public string mixerAttenuationParam;
    public Sfx sfxAssets;

    [Tooltip("Source for one-shot clips")] public AudioSource oneShotSource;
    [Tooltip("Pool of sources for loop clips")]
    public AudioSource[] loopSources;
    [Tooltip("Pool of secondary sources for loop clip warmup effects")] 
    public AudioSource[] loopWarmupSources;

    /// <summary>
    /// Describes a ramp: volume starts at startScale times the target and reaches the full target
    /// after duration seconds, shaped by ease.
    /// </summary>
    public struct WarmupOptions {
        public float duration;
        public float startScale;
        public Ease.Type ease;

        public float VolumeScale(float elapsed) {
            // InverseLerp clamps, so any elapsed time at or beyond duration gives 1 and thus the
            // full target.
            float s = Mathf.InverseLerp(0f, duration, elapsed);
            return Mathf.Lerp(startScale, 1f, Ease.ByType(ease, s));
        }
    }
    
    const float MinAttenuation = -23f;
    const float MaxAttenuation = 0f;
    
    readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
    readonly Dictionary<string, FieldInfo> _volumes = new Dictionary<string, FieldInfo>();
    /// <summary>
    /// Maps a clip name to the seconds left before that clip may play again.
    /// </summary>
    readonly Dictionary<string, float> _debounce = new Dictionary<string, float>();
    /// <summary>
    /// Indices into loopSources that no instance uses; the last entry is handed out first.
    /// </summary>
    readonly List<int> _freeLoopSources = new List<int>();
    /// <summary>
    /// Maps a handle to its live loop; an entry is removed when its source is freed.
    /// </summary>
    readonly Dictionary<long, LoopInstance> _loopInstances = new Dictionary<long, LoopInstance>();
    long _nextLoopHandle = 0;
    float _mixScale = 1f;

    protected override void Awake() {
        base.Awake();

        // Play and PlayLoop index _volumes by clip name, so every AudioClip field needs a float
        // field whose stripped name equals it, or those calls throw.
        foreach (var field in sfxAssets.GetType().GetFields()) {
            if (field.FieldType == typeof(AudioClip)) {
                _clips[field.Name] = field.GetValue(sfxAssets) as AudioClip;
            }
            if (field.FieldType == typeof(float)) {
                _volumes[StringUtil.StripSuffix(field.Name, "Volume")] = field;
            }
        }

        // All sources start free. loopWarmupSources is indexed with the same numbers, so it needs
        // at least as many entries.
        for (int i = 0; i < loopSources.Length; i++) {
            _freeLoopSources.Add(i);
        }
    }

    void Start() {
        ApplyMixScale();
    }

    void Update() {
        UpdateOneShotDebounce();
        UpdateLoopWarmup();
    }

    void UpdateOneShotDebounce() {
        // Iterates a copy because the loop removes and updates entries, which enumerating the
        // dictionary itself would not allow.
        foreach (var (clipName, t) in _debounce.ToArray()) {
            float newTime = t - Time.deltaTime;
            if (newTime <= 0f) {
                _debounce.Remove(clipName);
            }
            else {
                _debounce[clipName] = newTime;
            }
        }
    }
    
    void UpdateLoopWarmup() {
        float time = Time.time;
        foreach (var i in _loopInstances.Values) {
            if (i.warmup == null) {
                continue;
            }

            var warmup = i.warmup.Value;
            float target = i.EffectiveVolume();
            float elapsed = time - i.startTime;
            // Once the ramp ends, the main source takes over at the current target. This runs
            // every frame because warmup is never cleared, so it also picks up later
            // ScaleLoopVolume changes.
            if (elapsed >= warmup.duration) {
                loopSources[i.sourceIndex].volume = target;
                loopWarmupSources[i.sourceIndex].Stop();
            }
            else {
                // The main source stays at 0 meanwhile, as PlayLoop left it.
                loopWarmupSources[i.sourceIndex].volume = target * warmup.VolumeScale(elapsed);
            }
        }
    }

    public void Play(string clipName, float debounceTime = 0f) {
        if (string.IsNullOrEmpty(clipName)) {
            return;
        }

        if (_debounce.ContainsKey(clipName)) {
            return;
        }

        // This is recorded even with debounceTime 0: the entry is removed on the next Update, so
        // repeated calls within one frame still play once. It is recorded before the clip lookup,
        // so an unknown name is throttled too.
        _debounce[clipName] = debounceTime;

        if (!_clips.TryGetValue(clipName, out var clip)) {
            Debug.LogWarning($"sfx clip not found: {clipName}");
            return;
        }

        float clipVolume = (float)_volumes[clipName].GetValue(sfxAssets);
        oneShotSource.PlayOneShot(clip, clipVolume);
    }

    // Returns handle, or -1 if the clip name is empty or unknown
    public long PlayLoop(string clipName, WarmupOptions? warmup = null) {
        if (string.IsNullOrEmpty(clipName)) {
            return -1;
        }

        if (!_clips.TryGetValue(clipName, out var clip)) {
            Debug.LogWarning($"sfx clip not found: {clipName}");
            return -1;
        }

        float clipVolume = (float)_volumes[clipName].GetValue(sfxAssets);
        long handle = AllocLoopInstance(clipVolume, warmup);
        var instance = _loopInstances[handle];
        var source = loopSources[instance.sourceIndex];
        source.clip = clip;
        // The main source starts playing here even when warming up and is muted just below, so
        // both sources begin the clip together.
        source.volume = instance.EffectiveVolume();
        source.Play();

        if (instance.warmup != null) {
            source.volume = 0f;
            var warmupSource = loopWarmupSources[instance.sourceIndex];
            warmupSource.clip = clip;
            warmupSource.volume = instance.EffectiveVolume() * instance.warmup.Value.VolumeScale(0f);
            warmupSource.Play();
        }

        return handle;
    }

    public static void TryStopLoop(long loopHandle) {
        // Does nothing when TryGet yields no SfxManager instance.
        if (SfxManager.TryGet(out var sfx)) {
            sfx.StopLoop(loopHandle);
        }
    }

    public void StopLoop(long loopHandle) {
        // Unknown or already freed handles are ignored.
        FreeLoopInstance(loopHandle);
    }

    public void ScaleLoopVolume(long loopHandle, float scale) {
        if (!_loopInstances.TryGetValue(loopHandle, out var binding)) {
            return;
        }

        // LoopInstance is a struct, so the changed copy must be written back. Scales multiply: two
        // calls with 0.5 give 0.25, taking a clipVolume of 0.8 to 0.2.
        binding.volumeScale *= scale;
        _loopInstances[loopHandle] = binding;
        // During a warmup the main source stays silent; UpdateLoopWarmup applies the new scale.
        if (binding.warmup == null || Time.time - binding.startTime >= binding.warmup.Value.duration) {
            loopSources[binding.sourceIndex].volume = binding.clipVolume * binding.volumeScale;
        }
    }

    public void SetMixScale(float scale) {
        _mixScale = Mathf.Clamp01(scale);
        ApplyMixScale();
    }

    struct LoopInstance {
        public int sourceIndex;
        public float startTime;
        public float clipVolume;
        public float volumeScale;
        public WarmupOptions? warmup;

        public float EffectiveVolume() => clipVolume * volumeScale;
    }
    
    long AllocLoopInstance(float clipVolume, WarmupOptions? warmup) {
        if (_freeLoopSources.Count == 0) {
            // With every source busy, the loop started earliest is stopped and its source reused.
            // Its handle then does nothing, and since handles only grow, a stale one never reaches
            // the new loop.
            var (handle, _) = _loopInstances.OrderBy(kv => kv.Value.startTime).First();
            FreeLoopInstance(handle);
        }

        int sourceIndex = _freeLoopSources.Last();
        _freeLoopSources.RemoveAt(_freeLoopSources.Count - 1);
        // Handles start at 1, so the -1 that PlayLoop returns on failure never names a loop.
        ++_nextLoopHandle;
        long newHandle = _nextLoopHandle;
        _loopInstances[newHandle] = new LoopInstance {
            sourceIndex = sourceIndex,
            startTime = Time.time,
            clipVolume = clipVolume,
            volumeScale = 1f,
            warmup = warmup
        };
        return newHandle;
    }

    void FreeLoopInstance(long handle) {
        if (!_loopInstances.TryGetValue(handle, out var instance)) {
            return;
        }

        // Both the main and warmup source at this index are stopped, so a reused index starts
        // silent.
        loopSources[instance.sourceIndex].Stop();
        loopWarmupSources[instance.sourceIndex].Stop();
        _freeLoopSources.Add(instance.sourceIndex);
        _loopInstances.Remove(handle);
    }

    void ApplyMixScale() {
        float att = AudioUtil.ScaleToAttenuation(_mixScale, MinAttenuation, MaxAttenuation);
        mixer.SetFloat(mixerAttenuationParam, att);
    }
}
