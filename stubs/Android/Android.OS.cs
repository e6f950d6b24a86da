// Stand-in for the Android.OS, Android.Runtime, Android.Util, Android.Net, Android.Provider,
// Android.Media, Android.Webkit and Android.Text members that the app's Android head calls, and for
// the Android.Manifest and Android.Resource constants it names. The device's identity is fixed here;
// its folders come from StandIn.DeviceSettings.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public void PutString(string key, string value) => Values[key] = value;
	}

	public enum BuildVersionCodes { R = 30 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
			public static string Release => "11";
		}
		public const string Brand = "standin", Manufacturer = "StandIn", Model = "StandIn Phone", Device = "standin", Product = "standin",
			Id = "RP1A.201005.001", Fingerprint = "standin/standin/standin:11/RP1A.201005.001/1:user/release-keys";
	}

	public static class Environment
	{
		public const string DirectoryDocuments = "Documents", DirectoryDownloads = "Download", MediaMounted = "mounted";
		public static string ExternalStorageState => Directory.Exists(StandIn.DeviceSettings.ExternalDir) ? MediaMounted : "removed";
		public static bool IsExternalStorageRemovable => false;
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(StandIn.DeviceSettings.ExternalDir, type));
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }

	public class RaiseThrowableEventArgs : EventArgs { public Exception Exception { get; set; } }

	// Raised for Java exceptions that reach managed code; the stand-in has no Java side, so never.
	public static class AndroidEnvironment { public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser; }

	// Fixes up library resource ids at run time; an app without library resources has none to fix.
	public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string _Text;
		Uri(string text) { _Text = text; }
		public static Uri Parse(string text) => new Uri(text);
		public string Scheme => _Text.IndexOf(':') is int i && i > 0 ? _Text.Substring(0, i) : null;
		public override string ToString() => _Text;
	}
}

namespace Android.Provider
{
	public static class Settings { public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS"; }
}

namespace Android.Media
{
	// The device's media index; files written to external storage are found by listing it.
	public static class MediaScannerConnection
	{
		public interface IOnScanCompletedListener { }
		public static void ScanFile(Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback) { }
	}
}

namespace Android.Webkit
{
	// The stand-in's web views keep no cookies, so there are none to remove.
	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();
		public void RemoveAllCookie() { }
	}
}

namespace Android.Text
{
	public enum FromHtmlOptions { ModeLegacy = 0 }
	public interface ISpanned { }
	public class TextChangedEventArgs : EventArgs { }
	public static class TextUtils { public sealed class TruncateAt : Java.Lang.Object { } }

	public static class Html
	{
		class Spanned : Java.Lang.Object, ISpanned { internal string Text; public override string ToString() => Text; }
		public static ISpanned FromHtml(string source, FromHtmlOptions flags) =>
			new Spanned { Text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(source ?? "", "<[^>]*>", "")) };
	}
}

namespace Android
{
	public static class Manifest { public static class Permission { public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE"; } }
	public static class Resource { public static class Id { public const int Home = 16908332; } }
}
