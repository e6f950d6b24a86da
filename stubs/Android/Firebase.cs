// Stand-in for Firebase Analytics and Crashlytics as the app's Android head calls them: each event
// with its parameters, and each recorded error with its custom keys, is appended as one line to
// <data>/files/analytics.log of the stand-in device (tab-separated: time, kind, name, key=value...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public class FirebaseAnalytics
	{
		static readonly FirebaseAnalytics _Instance = new FirebaseAnalytics();
		Bundle _Defaults = new Bundle();

		public static FirebaseAnalytics GetInstance(Context context) => _Instance;
		public void SetDefaultEventParameters(Bundle parameters) => _Defaults = parameters ?? new Bundle();
		public void LogEvent(string name, Bundle parameters) =>
			Log("event", name, _Defaults.Values.Concat(parameters?.Values ?? new Dictionary<string, object>()));

		internal static void Log(string kind, string name, IEnumerable<KeyValuePair<string, object>> parameters)
		{
			string path = Path.Combine(StandIn.DeviceSettings.DataDir, "files", "analytics.log");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var fields = new[] { DateTime.UtcNow.ToString("o"), kind, name }.Concat(parameters.Select(p => p.Key + "=" + p.Value));
			lock (_Instance)
				File.AppendAllText(path, string.Join("\t", fields.Select(f => f?.Replace("\t", " ").Replace("\r", "").Replace("\n", "\\n"))) + "\n");
		}
	}
}

namespace Firebase.Crashlytics
{
	public class CustomKeysAndValues
	{
		internal readonly Dictionary<string, object> Keys = new Dictionary<string, object>();

		public class Builder
		{
			readonly CustomKeysAndValues _Result = new CustomKeysAndValues();
			public Builder PutString(string key, string value) { _Result.Keys[key] = value; return this; }
			public CustomKeysAndValues Build() => _Result;
		}
	}

	public class FirebaseCrashlytics
	{
		readonly Dictionary<string, object> _Keys = new Dictionary<string, object>();
		public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

		// Keys stay set for every later report, as Crashlytics keeps them.
		public void SetCustomKeys(CustomKeysAndValues keys) { foreach (var k in keys.Keys) _Keys[k.Key] = k.Value; }
		public void RecordException(Java.Lang.Throwable error) =>
			Firebase.Analytics.FirebaseAnalytics.Log("error", error.Message, _Keys.ToList());
	}
}
