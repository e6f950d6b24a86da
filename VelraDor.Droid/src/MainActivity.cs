/*
 * Sets up the Android app and relays platform events into the shared app code. SplashActivity is
 * the launcher: each time it resumes it starts MainActivity, and NoHistory keeps the splash out of
 * the back stack. MainActivity.OnCreate stores itself in the static Instance and loads the two
 * fonts. It then initializes Xamarin.Essentials, Forms and Maps, hooks exception loggers and loads
 * App. Services read Instance for resources and as the dialog context, so they depend on OnCreate
 * having run. Back presses, toolbar Home taps, permission answers, configuration changes and
 * activity results are passed on to delegates on this activity or on App.Device.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

using AndroidX.AppCompat.Widget;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using VelraDor.Interfaces;

namespace VelraDor.Droid {
    /// <summary>
    /// Listing screen size, orientation and font scale here makes Android deliver those changes to
    /// OnConfigurationChanged instead of recreating the activity, so the Forms app and its state
    /// survive a rotation.
    /// </summary>
    [Activity(Label = "VelraDor", Icon = "@drawable/LaunchIcon",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.FontScale,
        Theme = "@style/AndroidTheme")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity {
        /// <summary>
        /// The request code that starts the email intent; OnActivityResult matches it to fire
        /// OnEmailIntentFinished.
        /// </summary>
        public enum IntentCallbackID { Email = 1 }
        /// <summary>
        /// Permission request codes; OnRequestPermissionsResult uses them to pick which delegate
        /// receives the answer.
        /// </summary>
        public enum PermissionCallbackID { Location = 1, Storage = 2 }
        public delegate void PermissionResult(PermissionResultArg e);
        public delegate void EmailIntentFinished();

        public BackButtonPressed OnBackButtonPressed;
        public PermissionResult OnLocationPermissionResult;
        public PermissionResult OnStoragePermissionResult;
        public EmailIntentFinished OnEmailIntentFinished;

        /// <summary>
        /// Assigned at the start of OnCreate and null before that; services read it for display
        /// metrics, configuration and as the context for dialogs.
        /// </summary>
        public static MainActivity Instance;
        public static Typeface AppFont;
        public static Typeface AppFontBold;

        private Orientation _CurrentOrientation;
        /// <summary>
        /// Fixed at 1 and never reassigned, so OnConfigurationChanged always pushes the font scale
        /// back to 1.
        /// </summary>
        private readonly float _CurrentFontScale = 1f;

        protected override void OnCreate(Bundle bundle) {
            // Instance and the fonts are assigned before LoadApplication, so pages and services
            // created from there can already read them.
            Instance = this;
            AppFont = Typeface.CreateFromAsset(Assets, "lato_regular.ttf");
            AppFontBold = Typeface.CreateFromAsset(Assets, "lato_bold.ttf");

            // The tab bar and toolbar layouts are assigned ahead of base.OnCreate, as the Forms
            // activity expects.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle); // Must be called before using Xamarin.Essentials

            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);

            // These three handlers only write the exception to the app log and do not mark it as
            // handled.
            AppDomain.CurrentDomain.UnhandledException += _CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += _TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += _AndroidEnvironmentOnUnhandledException;

            LoadApplication(new App());

            // Resize mode makes the window shrink when the soft keyboard opens, instead of the
            // keyboard covering the content.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                // The toolbar Up arrow fires the same back callback as the hardware button, and
                // the base class still handles the item afterwards.
                case Android.Resource.Id.Home:
                    App.Device.OnBackButtonPressed?.Invoke();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed() {
            // The base back handling runs first, and the shared callback is fired after it.
            base.OnBackPressed();
            App.Device.OnBackButtonPressed?.Invoke();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
            // Xamarin.Essentials is given every result first, so its own pending permission
            // requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // The activity's own request codes hand the answer to their delegate; other codes have none.
            PermissionResult onResult = requestCode == (int)PermissionCallbackID.Location ? OnLocationPermissionResult
                : requestCode == (int)PermissionCallbackID.Storage ? OnStoragePermissionResult : null;
            // Only the first permission is read. The second argument is true only when the request
            // was denied and the rationale should not be shown, which Android reports after "don't
            // ask again"; for example, denied with rationale allowed gives (false, false).
            onResult?.Invoke(new PermissionResultArg(grantResults[0] == Android.Content.PM.Permission.Granted,
                grantResults[0] != Android.Content.PM.Permission.Granted && !ShouldShowRequestPermissionRationale(permissions[0])));
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnConfigurationChanged(Configuration newConfig) {
            // _CurrentOrientation starts at the enum default (Undefined), so the first reported
            // orientation always counts as a change.
            if (_CurrentOrientation != newConfig.Orientation) {
                App.Log(">>>>> Android.MainActivity.OnConfigurationChanged() -> Orientation Changed: FROM: " + _CurrentOrientation.ToString() +
                    " TO: " + newConfig.Orientation.ToString());
                _CurrentOrientation = newConfig.Orientation;

                // Portrait and Landscape are mapped to the shared Orientations values; any other
                // value is passed on as 0.
                App.Device.OnOrientationChanged?.Invoke(newConfig.Orientation == Orientation.Portrait ? Orientations.Portrait :
                    newConfig.Orientation == Orientation.Landscape ? Orientations.Landscape : 0);
            }
            // Any scale the user picks, for example 1.3, is logged and overwritten with 1 before
            // the base class sees the configuration, so text sizes stay fixed.
            if (_CurrentFontScale != newConfig.FontScale) {
                App.Log(">>>>> Android.MainActivity.OnConfigurationChanged() -> Font Scale Trying To Change: " + newConfig.FontScale.ToString() +
                " Forcing Back To: " + _CurrentFontScale.ToString());
                newConfig.FontScale = _CurrentFontScale;
            }

            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnPostCreate(Bundle savedInstanceState) {
            // The toolbar is present only once the Forms layout has been inflated, so it is looked
            // up here and becomes the support action bar only when found.
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (toolbar != null) {
                SetSupportActionBar(toolbar);
            }
            base.OnPostCreate(savedInstanceState);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
            // The result code and data are ignored. The email delegate runs once and is then
            // cleared, so each email intent needs a new callback.
            switch ((IntentCallbackID)requestCode) {
                case IntentCallbackID.Email:
                    OnEmailIntentFinished?.Invoke();
                    OnEmailIntentFinished = null;
                    break;
            }
        }

        private void _AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e) {
            App.Log("AndroidEnvironmentOnUnhandledException: " + e.Exception.ToString());
        }

        private void _TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            App.Log("TaskSchedulerOnUnobservedTaskException: " + e.Exception.ToString());
        }

        private void _CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            App.Log("CurrentDomainOnUnhandledException: " + e.ExceptionObject);
        }
    }

    /// <summary>
    /// The launcher activity. NoHistory removes it once MainActivity starts, so pressing back in
    /// MainActivity does not return to the splash.
    /// </summary>
    [Activity(Theme = "@style/AndroidTheme.Splash", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, NoHistory = true,
        Label = "VelraDor")]
    public class SplashActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity {
        //
        // Prevent the back button from canceling the startup process.
        //
        public override void OnBackPressed() {
        }

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume() {
            base.OnResume();
            // MainActivity is started from the application context every time the splash resumes.
            StartActivity(new Intent(global::Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
