// Stand-in for the Android.Content, Android.Content.PM and Android.Content.Res members that the app's
// Android head calls. The package (name, version, permissions, FileProvider authority) is read from
// the head's AndroidManifest.xml next to its assembly, the screen and folders from
// StandIn.DeviceSettings; intents are started by the stand-in device (StandIn.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public string PackageName => PackageManager.Package;
		public PackageManager PackageManager => PackageManager.Installed;
		public Resources Resources => Resources.System;
		public AssetManager Assets { get; } = new AssetManager();

		// As Android does, the databases folder is made when its path is asked for.
		public Java.IO.File GetDatabasePath(string name) =>
			new Java.IO.File(Path.Combine(Directory.CreateDirectory(Path.Combine(StandIn.DeviceSettings.DataDir, "databases")).FullName, name));

		/// <summary>
		/// Every service name except input_method gives null in this stub, whereas Android returns
		/// a manager for each system service.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new Views.InputMethods.InputMethodManager() : null;
		public virtual void StartActivity(Intent intent) => StandIn.Device.StartActivity(this, intent, -1);
	}

	[Flags]
	public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ExcludeFromRecents = 0x800000, ClearTop = 0x4000000, NewTask = 0x10000000 }

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
		public string PackageName { get; }
		public string ClassName { get; }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
			ActionSendto = "android.intent.action.SENDTO", ActionSendMultiple = "android.intent.action.SEND_MULTIPLE", ActionChooser = "android.intent.action.CHOOSER",
			ExtraEmail = "android.intent.extra.EMAIL", ExtraCc = "android.intent.extra.CC", ExtraBcc = "android.intent.extra.BCC",
			ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT", ExtraHtmlText = "android.intent.extra.HTML_TEXT",
			ExtraStream = "android.intent.extra.STREAM", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

		public Intent(string action = null, Net.Uri data = null) { Action = action; Data = data; }
		public Intent(Context context, Type type) { ActivityType = type; Component = new ComponentName(context.PackageName, type.FullName); }

		public string Action { get; set; }
		public Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ComponentName Component { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();
		// The app's own activity class an explicit intent names.
		internal Type ActivityType { get; }

		// As on Android, setting the data clears the type and setting the type clears the data.
		public Intent SetData(Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }

		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string message) : base(message) { } }

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
	public interface IDialogInterface { void Cancel(); void Dismiss(); }
	public interface IDialogInterfaceOnShowListener { void OnShow(IDialogInterface dialog); }
	public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
	public class DialogClickEventArgs : EventArgs { public DialogClickEventArgs(int which) { Which = which; } public int Which { get; } }
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, FontScale = 0x40000000 }
	public enum Permission { Denied = -1, Granted = 0 }
	[Flags]
	public enum PackageInfoFlags { MatchAll = 0x20000 }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public class ResolveInfo : Java.Lang.Object { public bool IsDefault { get; set; } }

	public class PackageManager : Java.Lang.Object
	{
		const string A = "http://schemas.android.com/apk/res/android";
		static XElement _Manifest;

		internal static PackageManager Installed { get; } = new PackageManager();
		internal static XElement Manifest => _Manifest ??= XElement.Load(Path.Combine(StandIn.DeviceSettings.AppDir, "AndroidManifest.xml"));
		internal static string Attr(XElement element, string name) => (string)element?.Attribute(XName.Get(name, A));
		internal static string Package => (string)Manifest.Attribute("package");
		internal static string Label => Attr(Manifest.Element("application"), "label");
		internal static IEnumerable<string> Permissions => Manifest.Elements("uses-permission").Select(e => Attr(e, "name"));
		internal static XElement Provider(string authority) => Manifest.Descendants("provider").FirstOrDefault(p => Attr(p, "authorities") == authority);

		/// <summary>
		/// Only the app's own package is known here, so any other name throws, even for an app the
		/// device answers intents with. Android returns the info of any installed package.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == Package
			? new PackageInfo { VersionName = Attr(Manifest, "versionName"), VersionCode = int.Parse(Attr(Manifest, "versionCode")) }
			: throw new NameNotFoundException(packageName);

		// The device's apps (other than this one) that answer the intent.
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
			StandIn.Device.AppFor(intent) != null ? new List<ResolveInfo> { new ResolveInfo { IsDefault = true } } : new List<ResolveInfo>();

		public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
	}
}

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

	public class Configuration : Java.Lang.Object
	{
		public Configuration() { }
		public Configuration(Configuration other) { Orientation = other.Orientation; FontScale = other.FontScale; }
		public Orientation Orientation { get; set; }
		public float FontScale { get; set; } = 1f;
	}

	public class AssetManager : Java.Lang.Object
	{
		internal string PathOf(string name) => Path.Combine(StandIn.DeviceSettings.AppDir, "Assets", name);
	}

	public class Resources : Java.Lang.Object
	{
		// The device's one set of resources: its screen and configuration.
		public static Resources System { get; } = new Resources();
		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();
		public class Theme : Java.Lang.Object { }

		internal void Reset()
		{
			var (width, height) = StandIn.DeviceSettings.ScreenPixels;
			DisplayMetrics.WidthPixels = width;
			DisplayMetrics.HeightPixels = height;
			DisplayMetrics.Density = StandIn.DeviceSettings.Density;
			Configuration.Orientation = width > height ? Orientation.Landscape : Orientation.Portrait;
			Configuration.FontScale = 1f;
		}

		// The app's resource ids, from its generated Resource class (kind: "Layout", "Id", "Drawable").
		static FieldInfo[] Ids(string kind) =>
			StandIn.Device.Head?.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource")?.GetFields() ?? new FieldInfo[0];
		internal static int IdOf(string kind, string name) => (int?)Ids(kind).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? 0;
		internal static string NameOf(string kind, int id) => Ids(kind).FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id)?.Name;
	}
}
