// Stand-in for the Unity engine's screen, cursor and quality settings: plain values with the engine's defaults, applied to nothing.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    // A 1920x1080 display; the window starts filling it.
    public static class Screen
    {
        static readonly Resolution[] Modes =
        {
            R(800, 600), R(1024, 768), R(1280, 720), R(1280, 800), R(1366, 768), R(1440, 900),
            R(1600, 900), R(1680, 1050), R(1920, 1080),
        };
        static Resolution R(int w, int h) => new Resolution { width = w, height = h };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static Resolution currentResolution => R(width, height);
        /// <summary>
        /// A fixed list, whereas Unity returns the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])Modes.Clone();

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Takes effect at once here, whereas Unity applies a new resolution when the current
            // frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public static class QualitySettings
    {
        static int level = 5;

        /// <summary>
        /// Six fixed names here, whereas Unity returns the quality levels defined in the project's
        /// settings.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int globalTextureMipmapLimit { get; set; }

        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
