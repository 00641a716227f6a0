using System;
using UnityEngine;

[Serializable]
public struct SpherePoint {
    // distance from origin
    public float radius;
    // polar angle theta, angle w.r.t. +Y
    public float polarRad;
    // azimuthal angle phi, angle w.r.t. +X
    public float azimuthRad;

    public SpherePoint(float radius, float polarRad, float azimuthRad) {
        this.radius = radius;
        this.polarRad = polarRad;
        this.azimuthRad = azimuthRad;
    }

    /// <summary>
    /// Polar angle 0 points along +Y. Azimuth 0 points along -Z, and azimuth pi/2 points along +X.
    /// </summary>
    public Vector3 ToVector3() {
        float radiusz = radius * Mathf.Sin(polarRad);
        float x = radiusz * Mathf.Sin(azimuthRad);
        float y = radius * Mathf.Cos(polarRad);
        float z = -radiusz * Mathf.Cos(azimuthRad);
        return new Vector3(x, y, z);
    }
}
