/*
 * Sends analytics events and non-fatal error reports to Firebase Analytics and Crashlytics. The
 * constructor attaches an "appVersion" default parameter to every later event, made of the app
 * version and the Forms runtime platform, for example "2.1 Android". LogEvent copies string pairs
 * into a Bundle. LogException and LogError first set the pairs as Crashlytics custom keys and then
 * record a throwable, so each report carries the keys set just before it.
 */
using System.Collections.Generic;

using Firebase.Analytics;

using VelraDor.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.FirebaseAnalyticsService_Android))]
namespace VelraDor.Droid.Services {
    internal class FirebaseAnalyticsService_Android : IFirebaseAnalyticsService {
        public FirebaseAnalyticsService_Android() {
            var bundle = new global::Android.OS.Bundle();
            bundle.PutString("appVersion", App.Device.AppVersion + " " + Xamarin.Forms.Device.RuntimePlatform);
            var analytics = FirebaseAnalytics.GetInstance(global::Android.App.Application.Context);
            analytics.SetDefaultEventParameters(bundle);
        }

        public void LogEvent(string eventId) {
            LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters) {
            var analytics = FirebaseAnalytics.GetInstance(global::Android.App.Application.Context);

            if (parameters == null) {
                // A null dictionary logs the event with no parameters of its own; the default
                // appVersion is still attached.
                analytics.LogEvent(eventId, null);
            } else {
                var bundle = new global::Android.OS.Bundle();

                foreach (var pair in parameters) {
                    bundle.PutString(pair.Key, pair.Value);
                }
                analytics.LogEvent(eventId, bundle);
            }
        }

        public void LogException(System.Exception ex, IDictionary<string, string> parameters) {
            // Unlike LogEvent, these two methods enumerate the dictionary directly, so a
            // parameters dictionary is required.
            var newParameters = new Firebase.Crashlytics.CustomKeysAndValues.Builder();
            foreach (var pair in parameters) {
                newParameters.PutString(pair.Key, pair.Value);
            }
            // Keys are set before the exception is recorded, so the report includes them. They
            // stay set for later reports until the same key is overwritten.
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKeys(newParameters.Build());

            Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
        }

        public void LogError(string category, IDictionary<string, string> parameters) {
            var newParameters = new Firebase.Crashlytics.CustomKeysAndValues.Builder();
            foreach (var pair in parameters) {
                newParameters.PutString(pair.Key, pair.Value);
            }
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKeys(newParameters.Build());

            // Log a non-fatal exception.
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(new Java.Lang.Throwable(category));
        }
    }
}
