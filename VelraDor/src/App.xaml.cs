using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor.Pages;

namespace VelraDor
{
    public partial class App : Application
    {
        /// <summary>
        /// Always false, so Log writes nothing.
        /// </summary>
        public static bool IsDebugMode { get { return false; } }
        public static bool ServiceAlertsEndpointEnabled = true;

        /// <summary>
        /// Resolved once when the class is first used, so the platform services must be registered
        /// before then.
        /// </summary>
        public static IDialog Popup = DependencyService.Get<IDialog>();
        public static IDevice Device = DependencyService.Get<IDevice>();
        public static IFile FileService = DependencyService.Get<IFile>();
        public static DB Database = null;
        public static GISData Webservice = null;
        /// <summary>
        /// Set only once MainPage exists; it stays null if construction throws first.
        /// </summary>
        public static INavigation NavStack;

        public Location CurrentLocation;
        public Location EditingLocation;

        public App()
        {
            InitializeComponent();

            // Intercept unhandled exceptions that occur during the app's construction
            // so that start-up crashes do not take the app down; the cause goes to analytics.
            try
            {
                // Initialize Threading helper
                ThreadState.Initialize(Environment.CurrentManagedThreadId);

                // Initialize Fonts and Colors
                Styling.Initialize();

                // Serve up initial business data and init the location service and database
                ServiceManager.Startup();
                // Created after ServiceManager.Startup and before the first page, so pages built
                // in HomePage can reach Database and Webservice.
                Database = new DB();
                Webservice = new GISData();

                // Initialize Current Location
                CurrentLocation = new Location();

                // Choose Initial Page
                MainPage = new NavigationPage(new HomePage())
                {
                    BarBackgroundColor = Styling.Blue,
                    BarTextColor = Color.White
                };

                // Store Navigation Stack
                NavStack = MainPage.Navigation;
            }
            catch (Exception ex)
            {
                Analytics.TrackException("Startup", "App", "Startup Failure", ex);
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {

        }

        /// <summary>
        /// Writes to the console only on iOS and only in debug mode, marshalled to the main thread.
        /// </summary>
        public static void Log(string text)
        {
            if (IsDebugMode)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        System.Console.WriteLine(text);
                });
            }
        }
    }
}
