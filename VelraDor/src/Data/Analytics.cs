/*
 * Static helpers that send exceptions, errors, events and screen views to the analytics service,
 * which DependencyService resolves anew on each call. Every detail travels as a string dictionary.
 * Each payload carries an orientation entry: "Landscape" when App.Device.Orientation equals
 * Orientations.Landscape, otherwise "Portrait". Both exception paths mark the report non-fatal
 * with the string "false".
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using VelraDor.Interfaces;

namespace VelraDor.Data {
    public static class Analytics {
        public static void TrackException(string page, string category, string action, Exception exception) {
            // Passes the exception object itself to LogException, so the dictionary holds only
            // page, category, action, orientation and fatal.
            DependencyService.Get<IFirebaseAnalyticsService>().LogException(exception, new Dictionary<string, string> {
                { "page", page },
                { "category", category },
                { "action", action },
                { "orientation", App.Device.Orientation == Orientations.Landscape ? "Landscape" : "Portrait" },
                { "fatal", "false" }
            });
        }
        public static void TrackException(string page, string category, string action, string message, string source, string stackTrace) {
            // The category serves as the error name given to LogError and also appears inside the
            // dictionary. The description is the ToString text of an AnalyticsException built from
            // the same parts.
            DependencyService.Get<IFirebaseAnalyticsService>().LogError(category, new Dictionary<string, string> {
                { "page", page },
                { "category", category },
                { "action", action },
                { "message", message },
                { "source", source },
                { "stackTrace", stackTrace },
                { "orientation", App.Device.Orientation == Orientations.Landscape ? "Landscape" : "Portrait" },
                { "description", new AnalyticsException(category, action, message, stackTrace, source).ToString() },
                { "fatal", "false" }
            });
        }

        public static void TrackEvent(string page, string category, string action, string label) {
            IFirebaseAnalyticsService firebase = DependencyService.Get<IFirebaseAnalyticsService>();
            // Strips all whitespace from the page name to form the event name, so "Sales Tax" is
            // logged as "SalesTax".
            string paramName = Regex.Replace(page, @"\s+", "");
            firebase.LogEvent(paramName, new Dictionary<string, string> {
                { "category", category },
                { "action", action },
                { "label", label },
                { "orientation", App.Device.Orientation == Orientations.Landscape ? "Landscape" : "Portrait" }
            });
        }

        public static void TrackPage(string screenName, string screenClass) {
            DependencyService.Get<IFirebaseAnalyticsService>().LogEvent("screen_view", new Dictionary<string, string> {
                { "screen_name", screenName },
                { "screen_class", screenClass },
                { "orientation", App.Device.Orientation == Orientations.Landscape ? "Landscape" : "Portrait" }
            });
        }
    }

    /// <summary>
    /// An exception whose Source and StackTrace come from given values rather than from being
    /// thrown. Its message joins category, action and message with single spaces, so "Sync", "Load"
    /// and "timeout" give "Sync Load timeout".
    /// </summary>
    public class AnalyticsException : Exception {
        private string _StackTrace;
        private string _Source;
        public override String Source { get { return _Source; } }
        public override String StackTrace { get { return _StackTrace; } }

        /// <summary>
        /// The given exception must not be null, because its Message is read in the base call
        /// before its stack trace and source are copied.
        /// </summary>
        public AnalyticsException(string category, string action, System.Exception exception) : base(category + " " + action + " " + exception.Message) {
            _StackTrace = exception.StackTrace;
            _Source = exception.Source;
        }

        public AnalyticsException(string category, string action, string message, string stackTrace, string source) : base(category + " " + action + " " + message) {
            _StackTrace = stackTrace;
            _Source = source;
        }
    }
}
