/*
 * Holds the app's shared colors and computes font, margin, header and footer sizes from the
 * device's screen. The colors are fixed when the type is initialized. Initialize must run before
 * views read the sizes, and App's constructor calls it right after ThreadState.Initialize. It
 * reads App.Device for the aspect ratio, density, screen width and height, and the height of a
 * line of text. The sizes are settable statics that later code reads directly.
 */
using System;
using Xamarin.Forms;
using VelraDor;

namespace VelraDor
{
    /// <summary>
    /// Theme, Text, Colors, Icons, and Image Sizing
    /// </summary>
    public static class Styling
    {
        #region Colors

        static public Color Blue { get; } = Color.FromHex("#1C5197");   // 28,81,151   - Buttons, Text, Highlight
        static public Color Orange { get; } = Color.FromHex("#F8B836"); // 248,184,54  - Selected Buttons
        static public Color TabGrey { get; } = Color.FromHex("#D9D9D9");    // 217,217,217 - Used with Settings pages
        static public Color HeaderGrey { get; } = Color.FromHex("#EFEFEF"); // 239,239,239 - Header Background
        static public Color Icons { get; } = Color.FromHex("#A9A9A9");  // 169,169,169 - Icons
        static public Color LightBlue { get; } = Color.FromHex("#4A86E8");   // 74,134,232  - Folder Headers
        static public Color IconBlue { get; } = Color.FromHex("#0A7AC4");  // 10,122,196  - Locations Icons
        static public Color WhiteText { get; } = Color.FromHex("#FFFFFF"); // 255,255,255 - Headers
        static public Color GreyText { get; } = Color.FromHex("#666666");  // 102,102,102 - Input text
        static public Color DarkText { get; } = Color.FromHex("#434343");  // 67,67,67    - Labels
        static public Color FadedText { get; } = Color.FromHex("#999999"); // 153,153,153 - Address
        static public Color Lines { get; } = Color.FromHex("#CCCCCC");     // 204,204,204 - Line delimiters
        static public Color BarelyVisibleLine { get; } = Color.FromHex("#E0E0E0");     // 224,224,224
        /// <summary>
        /// Has the same value as Blue but is a separate property, so changing Blue does not change
        /// it.
        /// </summary>
        static public Color WaitColor { get; } = Color.FromHex("#1C5197"); // 28,81, 151 - Blue wait indicator
        static public Color WaitColor2 { get; } = Color.FromHex("#666"); // 102,102,102 - Grey wait indicator
        static public Color WebWaitBackgroundColor { get; } = Color.FromHex("#66000000"); // Web BackgroundColor
        static public Color WindowBackground { get; } = Color.FromHex("#FFFAFAFA");    // 250,250,250
        static public Color ExpiredColor { get; } = Color.FromHex("#971C51");  // 151,28,81
        static public Color ExpiredRowColor { get; } = Color.FromHex("#E3E3E3");  // 227,227,227
        /// <summary>
        /// Static property initializers run in textual order, so ExpiredColor must stay declared
        /// above this line; otherwise this would read the default Color.
        /// </summary>
        static public Color AddressNotMatchedColor { get; } = ExpiredColor;
        static public Color Red { get; } = Color.FromHex("#F86464");
        static public Color Black { get; } = Color.Black;
        static public Color White { get; } = Color.White;
        static public Color Green { get; } = Color.FromHex("#D6DE23");
        static public Color Yellow { get; } = Color.Yellow;

        #endregion

        /// <summary>
        /// Stays 1 until Initialize replaces it: 0.5 on iOS, and 1 plus the font scale elsewhere.
        /// </summary>
        static public double SwitchScale { get; set; } = 1;


        #region Sizing


        /// <summary>
        /// Initialize sets this when an iOS screen's aspect ratio is under 0.5; here only the
        /// footer text margin reads it.
        /// </summary>
        public static bool IsIPhoneX = false;   // Are we on an iPhone X?
        static public readonly Thickness NoMargin = new Thickness(0, 0, 0, 0);
        static public Thickness FooterBarTextMargin;
        static public Thickness AddressFieldMarginSmallLandscape;

        static public double TinyFont { get; set; }
        static public double LittleFont { get; set; }
        static public double SmallFont { get; set; }
        static public double MediumFont { get; set; }
        static public double LargeFont { get; set; }
        static public double XLargeFont { get; set; }
        static public double XXLargeFont { get; set; }
        static public double FooterBarTextSize { get; set; }
        static public double FooterBarIconSizePortrait { get; set; }
        static public double FooterBarIconSizeLandscape { get; set; }
        static public double FooterHeightPortrait { get; set; }
        static public double FooterHeightLandscape { get; set; }
        static public double HeaderHeightPortrait { get; set; }
        static public double HeaderHeightLandscape { get; set; }

        public static void Initialize()
        {
            try
            {
                // Test for IPhone X which has a lower aspect ratio than other phones
                IsIPhoneX = (Device.RuntimePlatform == "iOS" && (App.Device.AspectRatio < 0.5));

                // Set the scaling factor based on screen dimensions (in inches)
                var density = App.Device.Density;
                var width = App.Device.ScreenWidthDIP;
                var height = App.Device.ScreenHeightDIP;

                // These are the base sizes before scaling. Each is reset on every Initialize call,
                // so running it twice does not compound the scale.
                TinyFont = 16;
                LittleFont = 18;
                SmallFont = 20;
                MediumFont = 23;
                LargeFont = 29;
                XLargeFont = 36;
                XXLargeFont = 45;

                // Pick a good font size based on screen size (including some very old android devices)
                var scaleFactor = 0;
                // Each wider threshold overrides the previous one, so a width of 800 gives 3 and
                // 1500 gives 6. Below 640 the factor stays 0.
                if (width >= 640) scaleFactor = 2;
                if (width >= 720) scaleFactor = 3;
                if (width >= 900) scaleFactor = 4;
                if (width >= 1200) scaleFactor = 5;
                if (width >= 1400) scaleFactor = 6;
                if (width >= 1600) scaleFactor = 7;

                // Narrow screens count half their density. A density under 1 is then raised to 1,
                // so the density term of the scale is never negative.
                if (width <= 360)
                    density = density / 2;

                if (density < 1)
                    density = 1;

                // Calculate the scale
                var scale = (scaleFactor * 0.25) + ((density - 1) * .05);
                // Worked example: width 800 and density 2 give scale 3*0.25 + 1*0.05 = 0.8, so
                // MediumFont 23 becomes 41.4. A width of 280 instead cuts MediumFont to 18.4.
                // Widths from 300 to 360 keep the base sizes because neither branch runs.
                if (width < 300)    // shrink fonts used on small devices
                {
                    // Reduce by 20%
                    TinyFont *= 0.8;
                    LittleFont *= 0.8;
                    SmallFont *= 0.8;
                    MediumFont *= 0.8;
                    LargeFont *= 0.8;
                    XLargeFont *= 0.8;
                    XXLargeFont *= 0.8;
                }
                else if (width > 360)
                {
                    TinyFont += (TinyFont * scale);
                    LittleFont += (LittleFont * scale);
                    SmallFont += (SmallFont * scale);
                    MediumFont += (MediumFont * scale);
                    LargeFont += (LargeFont * scale);
                    XLargeFont += (XLargeFont * scale);
                    XXLargeFont += (XXLargeFont * scale);
                }

                // Hack!  For some reason the iOS side scales differently -- so we need to compensate here
                SwitchScale = (Device.RuntimePlatform == "iOS") ? 0.5 : 1 + scale;

                // Set heights and calculate relative scaling
                FooterBarTextSize = TinyFont * 0.8;
                // The margin is picked in this order: iPhone X gets -23, other iOS -18, Android at
                // most 300 wide -8, wider Android -11, and any other platform gets NoMargin.
                FooterBarTextMargin = (Device.RuntimePlatform == "iOS" && IsIPhoneX) ? new Thickness(0, -23, 0, 0) :
                                    (Device.RuntimePlatform == "iOS" && !IsIPhoneX) ? new Thickness(0, -18, 0, 0) :
                                    (Device.RuntimePlatform == "Android" && App.Device.ScreenWidthDIP <= 300) ? new Thickness(0, -8, 0, 0) :
                                    (Device.RuntimePlatform == "Android" && App.Device.ScreenWidthDIP > 300) ? new Thickness(0, -11, 0, 0) : NoMargin;
                // Only Android gets the -15 top offset; iOS and any other platform use NoMargin.
                AddressFieldMarginSmallLandscape = (Device.RuntimePlatform == "Android") ? new Thickness(0, -15, 0, 0) :
                                    (Device.RuntimePlatform == "iOS") ? NoMargin : NoMargin;
                // Header and footer heights are fractions of the screen height. With a height of
                // 640, the header is 44.8 in portrait and 40.32 in landscape, and the footer is 64
                // and 57.6.
                HeaderHeightPortrait = height * 0.07;
                HeaderHeightLandscape = HeaderHeightPortrait * 0.9;
                FooterHeightPortrait = height * 0.1;
                FooterHeightLandscape = FooterHeightPortrait * 0.9;

                // Calculate icon size -  leave room for icon text with two very small spaces
                var iconLabelSize = App.Device.CalculateHeight("I", FooterBarTextSize);
                // Icons get the footer height minus the height of one line of footer text, so
                // FooterBarTextSize must be set before this step. The landscape icon is smaller
                // only because its footer is.
                FooterBarIconSizePortrait = FooterHeightPortrait - iconLabelSize;
                FooterBarIconSizeLandscape = FooterHeightLandscape - iconLabelSize;
            }
            catch (Exception ex)
            {
                // App.Log prints only when App.IsDebugMode is true, which it never is. A failure
                // is therefore swallowed, and every size not yet assigned keeps its previous
                // value, which is 0 on a first run.
                App.Log(">>>>> Xamarin.Styling.cs -> Static Constructor Threw Exception: " + ex.Message.ToString());
            }
        }
        #endregion
    }
}
