// Stand-in for Unity.Mathematics: the plain value types the game passes to Drawing calls (float2,
// float3, int2, quaternion), with the conversions and operators it uses.
namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
    }

    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public struct int2
    {
        public int x, y;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);
    }

    public struct quaternion
    {
        public float x, y, z, w;

        public quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
