/*
 * Clears the WebView cookie store and opens URLs in the device's default browser through an
 * ACTION_VIEW intent.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Webkit;

using VelraDor.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.WebHandler_Android))]
namespace VelraDor.Droid.Services {
    public class WebHandler_Android : IWebHandler {
        public WebHandler_Android() { }

        public void ClearCookies() {
            CookieManager.Instance.RemoveAllCookie();
        }

        public void LaunchUrlInDeviceBrowser(string url) {
            var intent = new Intent(Intent.ActionView, Uri.Parse(url));
            // The activity is started from the application context, not from an activity, and
            // Android requires the NewTask flag in that case.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
