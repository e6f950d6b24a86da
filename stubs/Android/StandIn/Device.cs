// Stand-in for the Android device around the app, the launcher's part: it starts the activity marked
// MainLauncher as Android does, runs the activities' lifecycle on the main thread, starts the app's
// own activities, and shows over the page what Android would: dialogs, permission prompts and the
// other apps that intents leaving the app open (one mail app, a browser, settings, the chooser).
// Screen() prints the page (from the Forms stand-in) and what lies over it; Run() takes one command:
// tap NAME [ROW], type NAME TEXT, done NAME, press BUTTON, back, rotate, fontscale SCALE, quit.
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace StandIn
{
	public static class Device
	{
		// Something over the page: a dialog, a permission prompt or another app.
		internal sealed class Overlay
		{
			public Func<string> Text;
			public Func<IEnumerable<string>> Buttons;
			public Action<string> Press;
			public Action Back;
		}

		static readonly List<Activity> _Activities = new List<Activity>();
		static readonly List<Overlay> _Overlays = new List<Overlay>();
		static Dictionary<string, string> _Permissions;
		static bool _Hooked;

		public static Assembly Head { get; private set; }
		public static bool Running => _Activities.Count > 0;
		static Activity Top => _Activities.LastOrDefault();
		static ActivityAttribute Info(Activity activity) => activity.GetType().GetCustomAttribute<ActivityAttribute>();

		// Starts the app from its launcher activity; again after Quit, as a fresh start of the app.
		public static void Start(Assembly head)
		{
			Head = head;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = DeviceSettings.Locale;
			DeviceSettings.AppDir = Path.GetDirectoryName(head.Location);
			// The app's Personal folder is its files/ folder, as on Android (.NET on Unix reads this variable).
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(DeviceSettings.DataDir, "files"));
			if (!_Hooked)
			{
				_Hooked = true;
				Xamarin.Essentials.Share.Requested += Share;
				Forms.QuitRequested += () => MainThread.Post(() => Top?.Finish());
			}
			MainThread.Invoke(() =>
			{
				if (Running) throw new InvalidOperationException("The app is already running.");
				foreach (string folder in new[] { "data/databases", "data/files", "data/cache", "external/Documents", "external/Download" })
					Directory.CreateDirectory(Path.Combine(DeviceSettings.Dir, folder));
				Resources.System.Reset();
				_Overlays.Clear();
				_Permissions = null;
				Launch(new Intent(Application.Context, head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)) { Action = Intent.ActionMain });
			});
			MainThread.WaitIdle();
		}

		// The app is swiped away: its activities pause, stop and go; the Forms app sleeps on the pause.
		public static void Quit()
		{
			MainThread.Invoke(QuitNow);
			MainThread.WaitIdle();
		}

		static void QuitNow()
		{
			_Overlays.Clear();
			foreach (var activity in Enumerable.Reverse(_Activities.ToList())) activity.Destroy();
			_Activities.Clear();
		}

		public static string Screen() => MainThread.Invoke(() =>
		{
			if (!Running) return "(the app is not running)";
			var text = new StringBuilder(Forms.Describe());
			foreach (var overlay in _Overlays)
				text.Append(overlay.Text() + "\n  press: " + string.Join(" | ", overlay.Buttons()) + " (or back)\n");
			return text.ToString();
		});

		// Runs one command on the main thread, waits until the app is idle and returns the screen,
		// headed by "! " and the reason when the command could not be done.
		public static string Run(string commandLine)
		{
			string[] words = (commandLine ?? "").Trim().Split(' ', 2);
			string verb = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
			string error = MainThread.Invoke(() => Command(verb, rest));
			MainThread.WaitIdle();
			return error == null ? Screen() : "! " + error + "\n" + Screen();
		}

		static string Command(string verb, string rest)
		{
			if (!Running) return "the app is not running";
			var top = _Overlays.LastOrDefault();
			switch (verb)
			{
				case "":
					return null;
				case "tap":
				case "type":
				case "done":
					if (top != null) return "the page is covered: press a button or go back";
					string[] args = rest.Split(' ', verb == "type" ? 2 : int.MaxValue, StringSplitOptions.RemoveEmptyEntries);
					return Forms.Command(verb, verb == "type" && args.Length == 1 ? new[] { args[0], "" } : args);
				case "press":
					string button = top?.Buttons().FirstOrDefault(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase));
					if (button == null) return top == null ? "nothing to press" : "no such button: " + rest;
					top.Press(button);
					return null;
				case "back":
					if (top != null) top.Back();
					else Top.OnBackPressed();
					return null;
				case "rotate":
					Rotate();
					return null;
				case "fontscale": // the font size is changed in the device's settings
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float scale)) return "fontscale SCALE";
					Resources.System.Configuration.FontScale = scale;
					foreach (var activity in _Activities.ToList())
						if (Info(activity).ConfigurationChanges.HasFlag(ConfigChanges.FontScale))
							activity.OnConfigurationChanged(new Configuration(Resources.System.Configuration));
					return null;
				case "quit":
					QuitNow();
					return null;
				default:
					return "unknown command: " + verb;
			}
		}

		// The screen turns: its sides swap, the activities that handle orientation changes hear of it,
		// and the shown page is laid out at the new size.
		static void Rotate()
		{
			var metrics = Resources.System.DisplayMetrics;
			(metrics.WidthPixels, metrics.HeightPixels) = (metrics.HeightPixels, metrics.WidthPixels);
			Resources.System.Configuration.Orientation = metrics.WidthPixels > metrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait;
			foreach (var activity in _Activities.ToList())
				if (Info(activity).ConfigurationChanges.HasFlag(ConfigChanges.Orientation))
					activity.OnConfigurationChanged(new Configuration(Resources.System.Configuration));
			Forms.SetScreenSize((double)metrics.WidthPixels / metrics.Density, (double)metrics.HeightPixels / metrics.Density);
		}

		static void Launch(Intent intent)
		{
			var info = intent.ActivityType.GetCustomAttribute<ActivityAttribute>() ?? throw new ActivityNotFoundException(intent.ActivityType + " is not declared as an activity");
			CheckResource(info.Theme);
			CheckResource(info.Icon);
			var previous = Top;
			previous?.Pause();
			var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
			activity.Intent = intent;
			_Activities.Add(activity);
			activity.Create();
			if (previous == null) return;
			previous.Stop();
			if (Info(previous).NoHistory) Drop(previous);
		}

		// What Android's build checks: a theme or icon that an activity names is among the app's resources.
		static void CheckResource(string name)
		{
			if (name == null) return;
			string kind = name.Substring(1, name.IndexOf('/') - 1), item = name.Substring(name.IndexOf('/') + 1);
			string folder = Path.Combine(DeviceSettings.AppDir, "Resources", kind == "style" ? "values" : kind);
			bool found = Directory.Exists(folder) && (kind == "style"
				? Directory.GetFiles(folder, "*.xml").Any(f => XElement.Load(f).Elements("style").Any(s => (string)s.Attribute("name") == item))
				: Directory.GetFiles(folder, item + ".*").Length > 0);
			if (!found) throw new Java.Lang.RuntimeException("Resource not found: " + name);
		}

		static void Drop(Activity activity)
		{
			_Activities.Remove(activity);
			activity.Destroy();
		}

		internal static void Finish(Activity activity) => MainThread.Post(() =>
		{
			if (!_Activities.Contains(activity)) return;
			activity.Pause();
			bool wasTop = activity == Top;
			_Activities.Remove(activity);
			if (wasTop) Top?.Show();
			activity.Destroy();
		});

		// An app activity is started; an intent for another app opens it over the page (a person
		// leaves it with ok or back) and, when started for a result, reports back.
		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			if (intent.ActivityType != null)
			{
				MainThread.Post(() => Launch(intent));
				return;
			}
			if (AppFor(intent) == null) throw new ActivityNotFoundException("No Activity found to handle " + Describe(intent));
			if (!(from is Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
				throw new Java.Lang.RuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
			var activity = from as Activity ?? Top;
			MainThread.Post(() =>
			{
				activity.Pause();
				Overlay app = null;
				void Close(Result result)
				{
					_Overlays.Remove(app);
					if (requestCode >= 0) activity.Deliver(requestCode, result, null);
					activity.Show();
				}
				Push(app = new Overlay { Text = () => Describe(intent), Buttons = () => new[] { "ok" }, Press = _ => Close(Result.Ok), Back = () => Close(Result.Canceled) });
			});
		}

		// The device's other apps: the one that answers an intent, or null.
		internal static string AppFor(Intent intent)
		{
			string scheme = intent.Data?.Scheme;
			if (intent.Component != null) return intent.Component.PackageName == "com.android.settings" ? "Settings" : null;
			switch (intent.Action)
			{
				case Intent.ActionChooser: return "Chooser";
				case Intent.ActionSendto: return scheme == "mailto" ? "Mail" : null;
				case Intent.ActionSend:
				case Intent.ActionSendMultiple: return "Mail";
				case Intent.ActionView: return scheme == "http" || scheme == "https" ? "Browser" : null;
				default: return intent.Action?.StartsWith("android.settings.") == true ? "Settings" : null;
			}
		}

		static string Describe(Intent intent)
		{
			var text = new StringBuilder($"[{AppFor(intent)}] {intent.Action ?? intent.Component?.ClassName}");
			if (intent.Data != null) text.Append(" " + intent.Data);
			if (intent.Type != null) text.Append(" (" + intent.Type + ")");
			foreach (var extra in intent.Extras)
				text.Append("\n  " + extra.Key.Substring(extra.Key.LastIndexOf('.') + 1).ToLowerInvariant() + ": " + (extra.Value is Intent inner ? Describe(inner).Replace("\n", "\n  ")
					: extra.Value is string[] list ? string.Join(", ", list) : extra.Value?.ToString().Replace("\n", "\n    ")));
			return text.ToString();
		}

		// Xamarin.Essentials' share sheet: the file goes to the chooser as Essentials sends it.
		static void Share(Xamarin.Essentials.ShareFileRequest request)
		{
			string file = request.File?.FullPath, type = Path.GetExtension(file) == ".csv" ? "text/csv" : Path.GetExtension(file) == ".txt" ? "text/plain" : "*/*";
			var send = new Intent(Intent.ActionSend).SetType(type).PutExtra(Intent.ExtraStream, file);
			StartActivity(Application.Context, Intent.CreateChooser(send, request.Title).AddFlags(ActivityFlags.NewTask), -1);
		}

		internal static void Push(Overlay overlay)
		{
			if (MainThread.IsMainThread) _Overlays.Add(overlay);
			else MainThread.Post(() => _Overlays.Add(overlay));
		}

		internal static void Remove(Overlay overlay)
		{
			if (MainThread.IsMainThread) _Overlays.Remove(overlay);
			else MainThread.Post(() => _Overlays.Remove(overlay));
		}

		// What the person answered for each permission, kept on the device: granted, denied (once: the
		// app may explain and ask again) or never (denied twice: no more prompts).
		static string PermissionsFile => Path.Combine(DeviceSettings.Dir, "permissions");
		static Dictionary<string, string> Permissions => _Permissions ??= File.Exists(PermissionsFile)
			? File.ReadAllLines(PermissionsFile).Select(l => l.Split(' ')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
		static string StateOf(string permission) => Permissions.TryGetValue(permission, out string state) ? state : null;
		internal static bool Granted(string permission) => StateOf(permission) == "granted";
		internal static bool ShouldShowRationale(string permission) => StateOf(permission) == "denied";

		// Permissions the manifest lacks are refused, granted or refused-for-good ones answered at once;
		// the others are asked (allow / deny; back dismisses, a denial unrecorded).
		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => MainThread.Post(() =>
		{
			var declared = PackageManager.Permissions.ToList();
			var ask = permissions.Where(p => declared.Contains(p) && StateOf(p) != "granted" && StateOf(p) != "never").ToArray();
			Overlay prompt = null;
			void Answer(string button)
			{
				_Overlays.Remove(prompt);
				foreach (string p in ask)
					if (button != null) Permissions[p] = button == "allow" ? "granted" : StateOf(p) == "denied" ? "never" : "denied";
				File.WriteAllLines(PermissionsFile, Permissions.Select(p => p.Key + " " + p.Value));
				activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted(p) ? Permission.Granted : Permission.Denied).ToArray());
				activity.Show();
			}
			if (ask.Length == 0) { Answer(null); return; }
			activity.Pause();
			Push(prompt = new Overlay
			{
				Text = () => $"[permission] Allow {PackageManager.Label} to use {string.Join(", ", ask)}?",
				Buttons = () => new[] { "allow", "deny" }, Press = Answer, Back = () => Answer(null)
			});
		});
	}
}
