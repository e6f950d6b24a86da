/*
 * Restyles the Android toolbar of every Xamarin.Forms NavigationPage. The constructor derives one
 * font size from the device's width and density. OnMeasure applies the app font and that size to
 * the title and to text menu items before the base measure runs. OnLayout then centres each title
 * TextView horizontally. The sizes live in static fields, so each new renderer recomputes them for
 * every instance, and the toolbar is looked up by the action_bar resource id on every pass.
 */
using Xamarin.Forms;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(VelraDor.Droid.Renderers.NavigationPage))]
namespace VelraDor.Droid.Renderers
{
	public class NavigationPage : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        // FIELDS
        private static VelraDor.Interfaces.IDevice _Device = DependencyService.Get<VelraDor.Interfaces.IDevice>();

        /// <summary>
        /// Title size in sp, written by each constructor call and read by OnMeasure for every
        /// toolbar TextView; it stays 1 until the first renderer is built.
        /// </summary>
        private static float _ToolbarTitleTextSize = 1f;
        /// <summary>
        /// Menu item size, copied from the title size in the constructor and applied to text menu
        /// items in OnMeasure.
        /// </summary>
        private static float _ToolbarItemTextSize = 1f;
        /// <summary>
        /// Set back to 1 by the constructor, which only logs it.
        /// </summary>
        private static float _BackButtonScale = 1f;



        // METHODS
		//  Constructor  //
		public NavigationPage(Context context) : base(context)
        {
            double screenWidth = _Device.ScreenWidthDIP;
            // Height is fixed at 50, so any device width above 50 takes the
            // width-greater-than-height branch in _CalculateScaledFont.
            double screenHeight = 50;

            // For example, a width of 411, a density of 2.625 and a base size of 12 give a
            // breakpoint ratio of 0 and a result of 12 × 1.08125 = 12.975.
            _ToolbarTitleTextSize = _CalculateScaledFont(Styling.TinyFont, _Device.Density, screenWidth, screenHeight);                
            _ToolbarItemTextSize = _ToolbarTitleTextSize;

            _BackButtonScale = 1f;

            App.Log(">>>>> Android.CustomNavigationPage.Constructor -> Toolbar Calculations: " + "\n\tToolbar Title Font Size: " + _ToolbarTitleTextSize.ToString() 
                                             + "\n\tToolbar Item Font Size: " + _ToolbarItemTextSize.ToString() + "\n\tBack Button Scale: " + _BackButtonScale.ToString());
        }


        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Any exception from the base layout or the centring is swallowed without logging.
            try
            {
                base.OnLayout(changed, l, t, r, b);

                // The toolbar is looked up again on every pass rather than cached; a page without
                // it ends layout after the base pass.
                var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.action_bar);
                if (toolbar == null) { return; }


                // Setting Toolbar Element style and positioning
                var childCount = toolbar.ChildCount;
                for (int i = 0; i < childCount; i++)
                {
                    Android.Views.View view = toolbar.GetChildAt(i);
                    if (view is Android.Widget.TextView)
                    {
                        // Centres by measured width, after base.OnLayout so the base positioning
                        // is overridden; for example, a 300 px title in a 1080 px toolbar gets x =
                        // 540 − 150 = 390.
                        view.SetX((toolbar.MeasuredWidth / 2f) - (view.MeasuredWidth / 2f)); 
                    }
                }
            }
            catch { }
        }        


        //  OnMeasure  //
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.action_bar);
            // With no toolbar, there is nothing to restyle, and only base.OnMeasure runs.
            if (toolbar == null) { base.OnMeasure(widthMeasureSpec, heightMeasureSpec); return; }


            // Setting Toolbar Element style and positioning
            var childCount = toolbar.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                Android.Views.View view = toolbar.GetChildAt(i);
                if (view is Android.Widget.TextView)
                {
                    var textView = (view as Android.Widget.TextView);
                    // The title gets the bold app font, the shared size in sp and no ellipsis
                    // marker.
                    textView.SetTypeface(MainActivity.AppFont, TypefaceStyle.Bold);
                    textView.SetTextSize(Android.Util.ComplexUnitType.Sp, _ToolbarTitleTextSize);
                    textView.Ellipsize = null;
                }
                else if (!(view is Android.Widget.ImageButton))
                {
                    // Image buttons are skipped, and of the remaining children only an
                    // ActionMenuView has its items restyled.
                    if (view is AndroidX.AppCompat.Widget.ActionMenuView)
                    {
                        AndroidX.AppCompat.Widget.ActionMenuView actionMenu = (toolbar.GetChildAt(i) as AndroidX.AppCompat.Widget.ActionMenuView);
                        for (int s = 0; s < actionMenu.ChildCount; s++)
                        {
                            // Compares exact types, so subclasses of ActionMenuItemView are not
                            // restyled.
                            if (actionMenu.GetChildAt(s).GetType() == typeof(AndroidX.AppCompat.View.Menu.ActionMenuItemView))
                            {
                                var menuItem = (actionMenu.GetChildAt(s) as AndroidX.AppCompat.View.Menu.ActionMenuItemView);          
                                
                                menuItem.SetAllCaps(false);
                                menuItem.Ellipsize = null;
                                // SetPadding takes pixels, so the right padding of 25 is not
                                // scaled by density, and the other three sides are cleared to 0.
                                menuItem.SetPadding(0, 0, 25, 0);
                                menuItem.SetTypeface(MainActivity.AppFont, TypefaceStyle.Bold);
                                menuItem.SetTextSize(Android.Util.ComplexUnitType.Sp, _ToolbarItemTextSize);
                            }
                        }
                    }
                }
            }


            // Move up the super class method.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }        


        //  _CalculateScaledFont  //
        // Formula originated from: https://forums.xamarin.com/discussion/72386/sp-for-forms-fontsize-which-equivalent-to-sp-for-android-fontsize
        private static float _CalculateScaledFont(double unscaledSize, double appScale, double screenWidth, double screenHeight)
        {
            // Swap For Orentation
            if (screenWidth > screenHeight)
            {
                var temp = screenWidth;
                screenHeight = screenWidth;
                screenWidth = temp;
            }


            // The checks are not chained with else, so each later threshold overwrites the earlier
            // ones and the ratio ends as the highest breakpoint reached: 0 below 640, 2 from 640,
            // rising to 7 from 1600; the value 1 is never produced.
            int breakPointRatio = 0;
            if (screenWidth >= 640f)
            {
                breakPointRatio = 2;
            }
            if (screenWidth >= 720f)
            {
                breakPointRatio = 3;
            }
            if (screenWidth >= 900f)
            {
                breakPointRatio = 4;
            }
            if (screenWidth >= 1200f)
            {
                breakPointRatio = 5;
            }
            if (screenWidth >= 1400f)
            {
                breakPointRatio = 6;
            }
            if (screenWidth >= 1600f)
            {
                breakPointRatio = 7;
            }


            // Narrow screens halve the density factor; for example, a width of 360 and a density
            // of 3 give 1.5.
            if (screenWidth <= 360)
            {
                appScale = appScale / 2.0d;
            }            


            // Sanity Check: At least "1" for non-device scale for large text if less than "1"
            if (appScale < 1)
            {
                appScale = 1;
            }

            // Each breakpoint step adds 25 % and each unit of density above 1 adds 5 %; for
            // example, a width of 720 and a density of 2 give 3 × 0.25 + 1 × 0.05 = 0.8, so a size
            // of 12 becomes 21.6.
            double correctionPercent = ((breakPointRatio * 0.25d) + ((appScale - 1) * .05d));
            float correctedScale = (float)(unscaledSize + (unscaledSize * correctionPercent));

            return correctedScale;
        }
    }
}
