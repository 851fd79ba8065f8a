// Stand-in for UnityEngine.Screen and SleepTimeout (Unity engine): screen size and dpi from the settings
// (UNITY_SCREEN_WIDTH / UNITY_SCREEN_HEIGHT / UNITY_SCREEN_DPI; default 1280x720, 320 dpi).
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class Screen
	{
		static int s_width = Setting("UNITY_SCREEN_WIDTH", 1280);
		static int s_height = Setting("UNITY_SCREEN_HEIGHT", 720);

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static float dpi { get { return Setting("UNITY_SCREEN_DPI", 320); } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>
		/// The fullscreen argument is ignored, and width and height change at once, where Unity
		/// switches resolution only once the current frame has finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
		}

		static int Setting(string name, int fallback)
		{
			int v;
			string s = Environment.GetEnvironmentVariable(name);
			return !string.IsNullOrEmpty(s) && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v > 0 ? v : fallback;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
