// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode: a fixed list of display modes and a stored
// current size/mode (1920x1080 full screen by default; restored on engine reset).
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        private static readonly Resolution[] s_Resolutions =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        private static int s_Width;
        private static int s_Height;
        private static FullScreenMode s_Mode;

        static Screen()
        {
            SetDefaults();
            Engine.Resetting += SetDefaults;
        }

        private static void SetDefaults()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_Mode = FullScreenMode.FullScreenWindow;
        }

        public static int width => s_Width;
        public static int height => s_Height;

        // Available modes, smallest first (a fresh copy each time, as in Unity).
        public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();

        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set
            {
                if (value && s_Mode == FullScreenMode.Windowed) s_Mode = FullScreenMode.FullScreenWindow;
                else if (!value) s_Mode = FullScreenMode.Windowed;
            }
        }

        public static FullScreenMode fullScreenMode
        {
            get => s_Mode;
            set => s_Mode = value;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new width, height and mode apply at once here, whereas in Unity a resolution
            // switch takes effect only after the current frame ends.
            s_Width = width;
            s_Height = height;
            s_Mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }
}
