// Stand-in for the AndroidX members that the app's Android head calls: permissions (answered by the
// stand-in device: what the person granted), FileProvider (the authority and paths the head's
// manifest and Resources/xml declare), and the AppCompat widgets that the dialogs and renderers name.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AView = Android.Views.View;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => StandIn.Device.Granted(permission) ? Permission.Granted : Permission.Denied;
	}

	public static class FileProvider
	{
		// content://<authority>/<name>/<path under the root> for the first configured root that holds the file.
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			var provider = PackageManager.Provider(authority) ?? throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
			string paths = PackageManager.Attr(provider.Element("meta-data"), "resource");
			string full = Path.GetFullPath(file.Path), data = StandIn.DeviceSettings.DataDir;
			foreach (var root in XElement.Load(Path.Combine(StandIn.DeviceSettings.AppDir, "Resources", "xml", paths.Substring(paths.IndexOf('/') + 1) + ".xml")).Elements())
			{
				string folder = root.Name.LocalName switch
				{
					"files-path" => Path.Combine(data, "files"), "cache-path" => Path.Combine(data, "cache"), "external-path" => StandIn.DeviceSettings.ExternalDir, _ => null
				};
				// Only files-path, cache-path and external-path roots are read here; AndroidX also
				// accepts other kinds, such as external-files-path and external-cache-path.
				if (folder == null) continue;
				folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.Combine(folder, (string)root.Attribute("path") ?? ".")));
				if (full.StartsWith(folder + "/"))
					return Android.Net.Uri.Parse($"content://{authority}/{(string)root.Attribute("name")}/{full.Substring(folder.Length + 1)}");
			}
			throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + full);
		}
	}
}

namespace AndroidX.Core.Content.Resources
{
	public static class ResourcesCompat
	{
		/// <summary>
		/// This ignores the id and theme and returns a new blank Drawable, unlike AndroidX, which
		/// loads the drawable resource that the id names.
		/// </summary>
		public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => new Android.Graphics.Drawables.Drawable();
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => StandIn.Device.RequestPermissions(activity, permissions, requestCode);
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : Android.Views.ViewGroup { public Toolbar(Context context) : base(context) { } }
	public class ActionMenuView : Android.Views.ViewGroup { public ActionMenuView(Context context) : base(context) { } }
	public class AppCompatButton : Android.Widget.Button { public AppCompatButton(Context context) : base(context) { } }
}

namespace AndroidX.AppCompat.View.Menu
{
	public class ActionMenuItemView : Android.Widget.TextView { public ActionMenuItemView(Context context) : base(context) { } }
}

namespace AndroidX.Legacy.Widget
{
	public class Space : AView { public Space(Context context) : base(context) { } }
}
