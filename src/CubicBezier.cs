using UnityEngine;

public struct CubicBezier {
    // the polynomial coefficients
    readonly float ax;
    readonly float bx;
    readonly float cx;
    readonly float ay;
    readonly float by;
    readonly float cy;

    public CubicBezier(float x1, float y1, float x2, float y2) {
        // These are power-basis coefficients for a curve fixed at (0,0) and (1,1). For example, x1
        // 0.25 and x2 0.75 give cx 0.75, bx 0, and ax 0.25.
        cx = 3.0f * x1;
        bx = 3.0f * (x2 - x1) - cx;
        ax = 1.0f - cx - bx;

        cy = 3.0f * y1;
        by = 3.0f * (y2 - y1) - cy;
        ay = 1.0f - cy - by;
    }

    // Get the value of the bezier curve from start to end with the specified first and second
    // control points.
    public float Solve(float x, float epsilon = 1E-5f) {
        return SampleCurveY(SolveCurveX(x, epsilon));
    }

    public float SampleCurveX(float t) {
        return ((ax * t + bx) * t + cx) * t;
    }

    public float SampleCurveY(float t) {
        return ((ay * t + by) * t + cy) * t;
    }

    /// Returns t such that x(t) is within epsilon of the given x, using Newton's method
    /// with a bisection fallback.
    public float SolveCurveX(float x, float epsilon = 1E-5f) {
        const int MaxSamples = 8;
        float currentX;

        // First try a few iterations of Newton's method -- normally very fast.
        float t2 = x;

        for (int i = 0; i < MaxSamples; ++i) {
            currentX = SampleCurveX(t2) - x;
            if (Mathf.Abs(currentX) < epsilon) {
                return t2;
            }

            float derivative = SampleCurveDerivativeX(t2);
            // Near-flat slopes would make the Newton step blow up, so the solver switches to
            // bisection.
            if (Mathf.Abs(derivative) < 1E-6f) {
                break;
            }

            t2 = t2 - currentX / derivative;
        }

        // Fall back to the bisection method for reliability.
        float t0 = 0.0f;
        float t1 = 1.0f;
        // Bisection restarts from x as its guess and assumes x(t) rises on [0,1]. x outside that
        // range is clamped to an end.
        t2 = x;

        if (t2 < t0) {
            return t0;
        }

        if (t2 > t1) {
            return t1;
        }

        // If epsilon is never met, the loop runs until the interval collapses in float precision.
        while (t0 < t1) {
            currentX = SampleCurveX(t2);
            if (Mathf.Abs(currentX - x) < epsilon) {
                return t2;
            }

            if (x > currentX) {
                t0 = t2;
            } else {
                t1 = t2;
            }

            t2 = (t1 - t0) * 0.5f + t0;
        }

        // Failure.
        return t2;
    }

    // Evaluates the given bezier's derivative at the given T
    public float SampleCurveDerivativeX(float t) {
        return (3.0f * ax * t + 2.0f * bx) * t + cx;
    }
}
