// Stand-in for UnityEngine.Cursor, CursorLockMode and CursorMode: stores what the game sets.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public static class Cursor
    {
        private static bool s_Visible = true;
        private static CursorLockMode s_LockState = CursorLockMode.None;

        static Cursor()
        {
            Engine.Resetting += () =>
            {
                s_Visible = true;
                s_LockState = CursorLockMode.None;
                texture = null;
                hotspot = Vector2.zero;
                mode = CursorMode.Auto;
            };
        }

        /// <summary>
        /// Here visible and lockState are plain stored values, so no pointer is hidden, locked or
        /// confined as Unity does.
        /// </summary>
        public static bool visible { get => s_Visible; set => s_Visible = value; }
        public static CursorLockMode lockState { get => s_LockState; set => s_LockState = value; }

        // Last SetCursor arguments (kept, never drawn; a test reads the texture).
        public static Texture2D texture { get; private set; }
        private static Vector2 hotspot;
        private static CursorMode mode;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
            mode = cursorMode;
        }
    }
}
