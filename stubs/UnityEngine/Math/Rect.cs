// Stand-in for UnityEngine.Rect: 2D rectangle (x, y, width, height).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only the raw fields, equality and formatting exist here. Unity's Rect also offers min, max,
    /// center, Contains and Overlaps.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public bool Equals(Rect o) => x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height);
        public override bool Equals(object obj) => obj is Rect o && Equals(o);
        public override int GetHashCode() =>
            unchecked(((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ width.GetHashCode()) * 397 ^ height.GetHashCode());

        public override string ToString()
        {
            var p = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + x.ToString("F2", p) + ", y:" + y.ToString("F2", p) + ", width:" + width.ToString("F2", p)
                + ", height:" + height.ToString("F2", p) + ")";
        }
    }
}
