// Stand-in for UnityEngine.Screen (the engine is not available here): the device's screen, whose size the host sets.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        AutoRotation
    }

    public static class Screen
    {
        public static int width;
        public static int height;
        public static float dpi;
        static ScreenOrientation orientationSet;

        /// <summary>
        /// Read back as a device reports it, the orientation the screen is in: with AutoRotation set, landscape
        /// while the screen is wider than high, else portrait.
        /// </summary>
        public static ScreenOrientation orientation
        {
            get { return orientationSet != ScreenOrientation.AutoRotation ? orientationSet : width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
            set { orientationSet = value; }
        }
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            dpi = 320;
            orientationSet = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = false;
        }

        static Screen() { Reset(); }
    }
}
