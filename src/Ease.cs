/*
 * Easing curves that map progress x in 0..1 to eased progress. Each returns 0 at x = 0 and 1 at x
 * = 1, and ByType lets the curve be chosen as data.
 */
using System;
using UnityEngine;

public static class Ease
{
    public enum Type { Linear, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, InOutQuart, };

    public static float ByType(Type t, float x) => t switch
    {
        Type.Linear => x,
        Type.InQuad => InQuad(x),
        Type.OutQuad => OutQuad(x),
        Type.InCubic => InCubic(x),
        Type.OutCubic => OutCubic(x),
        Type.InOutCubic => InOutCubic(x),
        Type.InOutQuart => InOutQuart(x),
        _ => throw Util.InvalidEnumValue(t),
    };

    public static float InQuad(float x) => x * x;

    public static float OutQuad(float x) => 1 - (1 - x) * (1 - x);

    public static float InCubic(float x) => x * x * x;

    public static float OutCubic(float x) => 1f - Mathf.Pow(1f - x, 3);

    /// <summary>
    /// The two halves meet at x = 0.5: 4·0.125 and 1 − 1/2 both give 0.5, so the curve is
    /// continuous there.
    /// </summary>
    public static float InOutCubic(float x) => x < 0.5 ? 4 * x * x * x : 1 - Mathf.Pow(-2f * x + 2f, 3) / 2f;

    public static float InOutQuart(float x) => x < 0.5 ? 8f * x * x * x * x : 1 - Mathf.Pow(-2f * x + 2f, 4) / 2f;
}
