/*
 * Gives the shared code device, OS, app and screen facts on Android, plus helpers to measure text
 * and convert between dp and pixels. Most screen values are read live from MainActivity.Instance's
 * display metrics and configuration, so they need that activity to have been created. The two
 * delegates are set by shared code and fired by MainActivity when the orientation changes or back
 * is pressed. The app's package info is read once into a static field and reused for the build and
 * version strings.
 */
using System;
using System.Text;

using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;

using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

using VelraDor.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.Device_Android))]
namespace VelraDor.Droid.Services {
    public class Device_Android : IDevice {
        #region Public Properties

        public OrientationChanged OnOrientationChanged { get; set; }
        public BackButtonPressed OnBackButtonPressed { get; set; }

        public string OperatingSystem { get { return "Android"; } }
        public string SDKVersionNumber { get { return Convert.ToString((int)Build.VERSION.SdkInt); } }
        public string OSVersionRelease { get { return Build.VERSION.Release; } }
        /// <summary>
        /// SdkInt is cast to the private enum, so 28 gives "Pie"; a level with no enum member, such
        /// as 33, gives "33".
        /// </summary>
        public string OSVersionName { get { return ((AndroidVersion)Build.VERSION.SdkInt).ToString(); } }
        public string BuildVersion { get { return _Info.VersionCode.ToString(); } }
        public string AppVersion { get { return _Info.VersionName.ToString(); } }
        public string Brand { get { return Build.Brand; } }
        public string Manufacturer { get { return Build.Manufacturer; } }
        public string Model { get { return Build.Model; } }
        public Tuple<int, int> Resolution {
            get {
                var metrics = MainActivity.Instance.Resources.DisplayMetrics;
                return new Tuple<int, int>(metrics.WidthPixels, metrics.HeightPixels);
            }
        }
        public double Density { get { return MainActivity.Instance.Resources.DisplayMetrics.Density; } }
        /// <summary>
        /// Uses the fixed short and long sides, so the ratio is the same in any orientation; 411 by
        /// 891 dp gives about 0.461.
        /// </summary>
        public double AspectRatio { get { return Convert.ToDouble(ScreenWidthDIP) / Convert.ToDouble(ScreenHeightDIP); } }
        /// <summary>
        /// No insets are reported on Android; the thickness is always zero.
        /// </summary>
        public Xamarin.Forms.Thickness SafeInsets { get { return new Xamarin.Forms.Thickness(0); } }

        // Screen Width/Height are calculated based upon the physical device size of the display. Therefore, they will never change.
        public int ScreenWidthDIP {
            get {
                var width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                var height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;

                // Returns the shorter physical side in dp whatever the orientation. Example:
                // 1080x2340 px at density 2.625 gives 1080 / 2.625 = 411.4, which Convert.ToInt32
                // rounds to 411.
                return width > height ? Convert.ToInt32(height / MainActivity.Instance.Resources.DisplayMetrics.Density) :
                    Convert.ToInt32(width / MainActivity.Instance.Resources.DisplayMetrics.Density);
            }
        }
        public int ScreenHeightDIP {
            get {
                var width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                var height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;

                // Returns the longer side in dp: 2340 / 2.625 = 891.4, rounded to 891 for the same
                // screen.
                return width > height ? Convert.ToInt32(width / MainActivity.Instance.Resources.DisplayMetrics.Density) :
                    Convert.ToInt32(height / MainActivity.Instance.Resources.DisplayMetrics.Density);
            }
        }

        // Current Screen Width/Height are directly related to the Orientation of the device so they will CHANGE.
        public int CurrentScreenWidthDIP {
            get {
                // Reads the width as currently oriented, so it swaps with the height when the
                // device rotates.
                return Convert.ToInt32(MainActivity.Instance.Resources.DisplayMetrics.WidthPixels / MainActivity.Instance.Resources.DisplayMetrics.Density);
            }
        }

        public int CurrentScreenHeightDIP {
            get {
                return Convert.ToInt32(MainActivity.Instance.Resources.DisplayMetrics.HeightPixels / MainActivity.Instance.Resources.DisplayMetrics.Density);
            }
        }

        public int Orientation {
            get {
                // Unlike MainActivity's change event, which sends 0, this getter returns -1 for
                // any orientation that is neither portrait nor landscape.
                switch (MainActivity.Instance.Resources.Configuration.Orientation) {
                    case global::Android.Content.Res.Orientation.Portrait:
                        return Orientations.Portrait;
                    case global::Android.Content.Res.Orientation.Landscape:
                        return Orientations.Landscape;
                    default:
                        return -1;
                }
            }
        }
        public string UserAgent { get { return Java.Lang.JavaSystem.GetProperty("http.agent"); } }
        public bool IsEmulator {
            get {
                // Returns true as soon as any build string matches a marker that is common on
                // emulator images; a real device whose strings match none of them returns false.
                return Build.Fingerprint.StartsWith("generic")
                    || Build.Fingerprint.StartsWith("unknown")
                    || Build.Model.Contains("google_sdk")
                    || Build.Model.Contains("Emulator")
                    || Build.Model.Contains("Android SDK built for x86")
                    || Build.Manufacturer.Contains("Genymotion")
                    || (Build.Brand.StartsWith("generic") && Build.Device.StartsWith("generic"))
                    || "google_sdk".Equals(Build.Product);
            }
        }
        #endregion

        #region Constructor

        public Device_Android() {
            // The debug log reads screen metrics through MainActivity.Instance, so in debug mode
            // this service must be created after MainActivity.OnCreate.
            if (App.IsDebugMode) {
                App.Log(ToInfoString());
            }
        }
        #endregion
        #region Public Methods

        public double CalculateHeight(string text, double fontSize) {
            return CalculateDimension("height", text, fontSize);
        }

        public double CalculateWidth(string text, double fontSize) {
            return CalculateDimension("width", text, fontSize);
        }
        #endregion
        #region Static Methods

        public static int DPToPixel(int dp) {
            // Rounds up, so 10 dp at density 2.625 (26.25 px) gives 27.
            return (int)Math.Ceiling((Convert.ToDouble(dp) * MainActivity.Instance.Resources.DisplayMetrics.Density));
        }

        public static int PixelToDP(int pixel) {
            // Also rounds up: 100 px at density 2.625 is 38.1 dp and gives 39.
            return (int)Math.Ceiling((Convert.ToDouble(pixel) / MainActivity.Instance.Resources.DisplayMetrics.Density));
        }
        /// <summary>
        /// Measures text in a throwaway TextView. The font size is set in pixels, not sp, and
        /// Measure(0, 0) passes unspecified measure specs, so the view reports its natural
        /// unconstrained size. Any selector other than "height" or "width" returns 0.
        /// </summary>
        public static double CalculateDimension(string heightOrWidth, string text, double fontSize) {
            var measureForm = new TextView(Android.App.Application.Context) { Text = text };
            measureForm.SetTextSize(ComplexUnitType.Px, (float)fontSize);
            measureForm.Measure(0, 0);

            switch (heightOrWidth) {
                case "height": return measureForm.MeasuredHeight;
                case "width": return measureForm.MeasuredWidth;
                default: return 0;
            }
        }
        #endregion
        #region Enums

        private enum AndroidVersion {
            Base2008 = 1,
            Base2009 = 2,
            Cupcake = 3,
            Donut = 4,
            Eclair = 5,
            Eclair2 = 6,
            Eclair3 = 7,
            Froyo = 8,
            Gingerbread = 9,
            Gingerbread2 = 10,
            Honeycomb = 11,
            Honeycomb2 = 12,
            Honeycomb3 = 13,
            IceCreamSandwich = 14,
            IceCreamSandwich2 = 15,
            JellyBean = 16,
            JellyBean2 = 17,
            JellyBean3 = 18,
            KitKat = 19,
            KitKatWatch = 20,
            Lollipop = 21,
            Lollipop2 = 22,
            Marshmallow = 23,
            Nougat = 24,
            Nougat2 = 25,
            Oreo = 26,
            Oreo2 = 27,
            Pie = 28,
            PiePlus1 = 29,
            PiePlus2 = 30,
            CurrentDevelopment = 10000,
        }
        /// <summary>
        /// Read once, when the class is first used; BuildVersion and AppVersion return its version
        /// code and version name.
        /// </summary>
        static PackageInfo _Info = global::Android.App.Application.Context.PackageManager.GetPackageInfo(global::Android.App.Application.Context.PackageName, 0);
        #endregion

        #region Object Conversion

        /// <summary>
        /// Calls every listed getter, so it needs MainActivity.Instance set, like the screen
        /// properties it reports.
        /// </summary>
        public string ToInfoString() {
            var info = new StringBuilder();

            info.AppendLine("DEVICE INFO TEST");
            info.AppendLine("Operating System: " + OperatingSystem);
            info.AppendLine("SDK Version: " + SDKVersionNumber);
            info.AppendLine("OS Version: " + OSVersionName);
            info.AppendLine("OS Release: " + OSVersionRelease);
            info.AppendLine("Build Version: " + BuildVersion);
            info.AppendLine("Brand: " + Brand);
            info.AppendLine("Manufacturer: " + Manufacturer);
            info.AppendLine("Model: " + Model);
            info.AppendLine("UserAgent: " + UserAgent);
            info.AppendLine("Is Emulator: " + IsEmulator.ToString());
            info.AppendLine("Density: " + Density.ToString());
            info.AppendLine("Resolution: " + Resolution.Item1.ToString() + "x" + Resolution.Item2.ToString());
            info.AppendLine("ScreenWidthDIP: " + ScreenWidthDIP.ToString());
            info.AppendLine("ScreenHeightDIP: " + ScreenHeightDIP.ToString());

            return info.ToString();
        }
        #endregion
    }
}
