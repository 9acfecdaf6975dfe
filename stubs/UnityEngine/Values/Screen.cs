// Stands in for Unity: UnityEngine.Screen - one fixed resolution (1280x720) that SetResolution may change.
namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static int w = 1280, h = 720;

		public static int width => w;
		public static int height => h;
		/// <summary>
		/// Fixed at 96 whatever the display; Unity reports the device's DPI, or 0 when unknown.
		/// </summary>
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };

		public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
	}
}
