// Stand-in for UnityEngine.Vector4: 4D float vector (used with Matrix4x4).
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Vector4, this stub has no operators (arithmetic, ==, !=) and no Vector3
    /// conversions.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public bool Equals(Vector4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object obj) => obj is Vector4 o && Equals(o);
        public override int GetHashCode() =>
            unchecked(((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode()) * 397 ^ w.GetHashCode());

        public override string ToString()
        {
            var p = CultureInfo.InvariantCulture.NumberFormat;
            return "(" + x.ToString("F2", p) + ", " + y.ToString("F2", p) + ", " + z.ToString("F2", p) + ", " + w.ToString("F2", p) + ")";
        }
    }
}
