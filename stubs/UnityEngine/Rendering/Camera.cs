// Stand-in for UnityEngine.Camera: viewport rect, perspective or orthographic projection from the transform and
// Screen.width/height, for WorldToScreenPoint and ScreenPointToRay. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        static Camera() { Engine.Resetting += () => s_All.Clear(); }

        public Camera() { s_All.Add(this); }

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0, 0, 1, 1);

        // The first enabled camera on an active object tagged MainCamera, else the first such camera.
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                var live = s_All.FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
                return live.Find(c => c.CompareTag("MainCamera")) ?? (live.Count > 0 ? live[0] : null);
            }
        }

        internal Rect pixelRect
        {
            get
            {
                float w = Screen.width, h = Screen.height;
                float x0 = Mathf.Clamp01(rect.x), y0 = Mathf.Clamp01(rect.y);
                float x1 = Mathf.Clamp01(rect.x + rect.width), y1 = Mathf.Clamp01(rect.y + rect.height);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        const float NearClipPlane = 0.3f;

        float Aspect
        {
            get { var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; }
        }

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        Vector2 HalfView()
        {
            if (orthographic) return new Vector2(orthographicSize * Aspect, orthographicSize);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(t * Aspect, t);
        }

        // Screen x/y in pixels; z is the distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfView();
            float depth = orthographic ? 1f : local.z;
            float nx = depth != 0 ? local.x / (depth * half.x) : 0f;
            float ny = depth != 0 ? local.y / (depth * half.y) : 0f;
            Rect r = pixelRect;
            return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, local.z);
        }

        // A ray from the near plane through the screen point (pixels).
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = pixelRect;
            float nx = r.width > 0 ? (position.x - r.x) / r.width * 2f - 1f : 0f;
            float ny = r.height > 0 ? (position.y - r.y) / r.height * 2f - 1f : 0f;
            Vector2 half = HalfView();
            Quaternion rot = transform.rotation;
            if (orthographic)
            {
                Vector3 localOrigin = new Vector3(nx * half.x, ny * half.y, NearClipPlane);
                return new Ray(transform.position + rot * localOrigin, rot * Vector3.forward);
            }
            Vector3 dir = new Vector3(nx * half.x, ny * half.y, 1f);
            return new Ray(transform.position + rot * (dir * NearClipPlane), rot * dir);
        }
    }
}
