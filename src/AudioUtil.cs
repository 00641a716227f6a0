using UnityEngine;

public static class AudioUtil {
    public const float MuteAttenuation = -80f;
    public const float MinAudibleAttenuation = -20f;
    public const float MaxAttenuation = 0f;

    // Convert a value in [0, 1] to a value in [min, max] dB, with max capped at 0dB and 0 mapped to -80dB.
    public static float ScaleToAttenuation(float t, float min, float max) {
        // Zero input mutes outright instead of mapping to min. For example, t 0.5 with min -20 and
        // max 0 gives -10 dB.
        if (t == 0f) {
            return MuteAttenuation;
        }

        // The cap keeps the output from rising above 0 dB.
        max = Mathf.Min(max, MaxAttenuation);
        return Mathf.Lerp(min, max, t);
    }
}
