// Stand-in for the device's own settings, from environment variables (defaults when unset):
// VELRADOR_DEVICE_DIR (default ~/.velrador-device) holds the app's data folder data/ (databases/,
// files/, cache/), external storage external/ (Documents/, Download/) and the permissions granted;
// VELRADOR_SCREEN is the screen in pixels ("1080x2340"), VELRADOR_DENSITY its density ("2.625");
// VELRADOR_DEVICE_POSITION ("latitude,longitude"; unset: no fix) is read by the Essentials stand-in;
// VELRADOR_LOCALE is the device's language and region ("en-US").
using System;
using System.Globalization;
using System.IO;

namespace StandIn
{
	public static class DeviceSettings
	{
		static string Get(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
		}

		public static string Dir => Get("VELRADOR_DEVICE_DIR", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".velrador-device"));
		public static string DataDir => Path.Combine(Dir, "data");
		public static string ExternalDir => Path.Combine(Dir, "external");
		public static CultureInfo Locale => new CultureInfo(Get("VELRADOR_LOCALE", "en-US"));
		public static float Density => float.Parse(Get("VELRADOR_DENSITY", "2.625"), CultureInfo.InvariantCulture);

		public static (int Width, int Height) ScreenPixels
		{
			get
			{
				string[] sides = Get("VELRADOR_SCREEN", "1080x2340").Split('x');
				return (int.Parse(sides[0]), int.Parse(sides[1]));
			}
		}

		// The installed app: the head assembly's folder, with its AndroidManifest.xml, Assets/ and Resources/.
		public static string AppDir { get; set; } = AppContext.BaseDirectory;
	}
}
