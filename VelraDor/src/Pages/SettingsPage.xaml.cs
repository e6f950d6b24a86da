/*
 * A settings page that fills in its labels and view model once at construction, then sizes its
 * dividers, section headers, switches and icons from the screen height and font metrics. Layout
 * runs when the page appears: at once on iOS, or on Android only once the page has a height. It
 * runs again on each orientation change while the page is visible, and on Android once at the
 * first size change. Device event handlers are attached in OnAppearing and detached in
 * OnDisappearing, so a hidden page stops reacting to rotation and back presses.
 */
using System;

using Xamarin.Forms;

using VelraDor.Interfaces;
using VelraDor.Data;
using VelraDor.ViewModels;

namespace VelraDor.Pages
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// One static margin shared by all seven divider rows, 45 units in from the left and right
        /// edges.
        /// </summary>
        private static readonly Thickness _RowDividerMargin = new Thickness(45.0, 0.0, 45.0, 0.0);

	    /// <summary>
	    /// InitializeComponent must run first, because _LoadData hands the named switches to the
	    /// view model and sets label texts on controls that exist only after it.
	    /// </summary>
	    public SettingsPage ()
		{
		    InitializeComponent();
			_WireEvents();
			_LoadData();
		}

        protected override void OnAppearing()
        {
            // The page is tracked on every appearance, not just the first.
            Data.Analytics.TrackPage("Settings", "SettingsPage");

            base.OnAppearing();

            // These subscriptions are removed in OnDisappearing; without that pairing, the page
            // would keep relaying out after it is hidden.
            App.Device.OnOrientationChanged += _OnDeviceRotated;
            App.Device.OnBackButtonPressed += _OnBackButtonPressed;

            // Height stays -1 on Android until the first layout pass. In that case, layout waits
            // for the one-time SizeChanged handler wired in _WireEvents.
            if ((Device.RuntimePlatform == Device.iOS) ||
                ((Device.RuntimePlatform == Device.Android) && (Height != -1)))
            {
                _LayoutElements(App.Device.Orientation, App.Device.Density);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.Device.OnOrientationChanged -= _OnDeviceRotated;
            App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
        }

        private void _OnBackButtonPressed()
        {

        }

        private void _WireEvents()
        {
            // Only Android needs the deferred layout, matching the Height check in OnAppearing.
            if (Device.RuntimePlatform == Device.Android)
            {
                SizeChanged += _OnSizeChanged;
            }
        }

	    /// <summary>
	    /// Divider thickness grows in steps with screen height, and every row's padding and label
	    /// size use the same values so the rows stay aligned.
	    /// </summary>
	    private void _LayoutElements(int orientation, double fontScale)
	    {
            double scrnHeight = App.Device.ScreenHeightDIP;
            var rowHeight = 1.0;

            // For example, a 900 DIP screen fails the 1200 test and passes the 800 test, giving
            // 2.0. Anything under 800 keeps 1.0.
            if (scrnHeight >= 1200)
            {
                rowHeight = 3.0;
            }
            else if (scrnHeight >= 800)
            {
                rowHeight = 2.0;
            }

            hrRateReview.HeightRequest = rowHeight;
            hrServiceAlert.HeightRequest = rowHeight;
            hrAbout.HeightRequest = rowHeight;
            hrTermsOfUse.HeightRequest = rowHeight;
            hrApplicationVersion.HeightRequest = rowHeight;
            hrAlwaysCalculate.HeightRequest = rowHeight;
            hrSubscribe.HeightRequest = rowHeight;

            hrRateReview.Margin = _RowDividerMargin;
            hrServiceAlert.Margin = _RowDividerMargin;
            hrAbout.Margin = _RowDividerMargin;
            hrTermsOfUse.Margin = _RowDividerMargin;
            hrApplicationVersion.Margin = _RowDividerMargin;
            hrAlwaysCalculate.Margin = _RowDividerMargin;
            hrSubscribe.Margin = _RowDividerMargin;

            var largeLabelFontSize = Styling.SmallFont * 1.15;
            var paddingSmall = new Thickness(15.0, 2.0, 0, 2.0);

            pnlShareHeader.BackgroundColor = Styling.WindowBackground;
            pnlShareHeader.Padding = paddingSmall;
            lblShare.FontSize = largeLabelFontSize;

            pnlLegalHeader.BackgroundColor = Styling.WindowBackground;
            pnlLegalHeader.Padding = paddingSmall;
            lblLegal.FontSize = largeLabelFontSize;

            pnlServiceHeader.BackgroundColor = Styling.WindowBackground;
            pnlServiceHeader.Padding = paddingSmall;
            lblService.FontSize = largeLabelFontSize;

            // The help icon is half the rendered height of a capital "I" at the small font size,
            // so it scales with text size.
            var helpIconSize = App.Device.CalculateHeight("I", Styling.SmallFont) * 0.5;

            pnlAllowServiceAlertsHelp.HeightRequest = helpIconSize;
            pnlAllowServiceAlertsHelp.WidthRequest = helpIconSize;
            imgAllowServiceAlertsHelp.Margin = new Thickness(0.0, -5.0, 0.0, 0.0);

            var paddingLarge = new Thickness(45.0, 0.0, 45.0, 0.0);

            // On screens 480 DIP tall or shorter, a negative vertical padding of -3 pulls the rows
            // closer together.
            if (App.Device.ScreenHeightDIP <= 480)
            {
                paddingLarge = new Thickness(45.0, -3.0, 45.0, -3.0);
            }

            var iconHeight = App.Device.CalculateHeight("I", Styling.SmallFont);

            pnlAllowServiceAlerts.Padding = paddingLarge;
            lblServiceAlerts.FontSize = Styling.SmallFont;
            chkServiceAlerts.Scale = Styling.SwitchScale;

            // On iOS, a -9 right margin lets the scaled switch reach 9 units further into the
            // row's right side.
            if (Device.RuntimePlatform == Device.iOS)
            {
                chkServiceAlerts.Margin = new Thickness(0.0, 0.0, -9.0, 0.0);
            }

            pnlAlwaysCalculate.Padding = paddingLarge;
            lblAlwaysCalculate.FontSize = Styling.SmallFont;
            chkAlwaysCalculate.Scale = Styling.SwitchScale;

            if (Device.RuntimePlatform == Device.iOS)
            {
                chkAlwaysCalculate.Margin = new Thickness(0.0, 0.0, -9.0, 0.0);
            }

            pnlRateReview.Padding = paddingLarge;
            lblRateReview.FontSize = Styling.SmallFont;
            imgRateReview.HeightRequest = iconHeight;

            pnlTellAFriend.Padding = paddingLarge;
            lblTellAFriend.FontSize = Styling.SmallFont;
            imgTellAFriend.HeightRequest = iconHeight;

            pnlSendFeedback.Padding = paddingLarge;
            lblSendFeedback.FontSize = Styling.SmallFont;
            imgSendFeedback.HeightRequest = iconHeight;

            pnlAbout.Padding = paddingLarge;
            lblAbout.FontSize = Styling.SmallFont;
            imgAbout.HeightRequest = iconHeight;

            pnlTermsOfUse.Padding = paddingLarge;
            lblTermsOfUse.FontSize = Styling.SmallFont;
            imgTermsOfUse.HeightRequest = iconHeight;

            pnlApplicationVersion.Padding = paddingLarge;
            lblApplicationVersion.FontSize = Styling.SmallFont;
            imgApplicationVersion.HeightRequest = iconHeight;

            pnlPrivacyPolicy.Padding = paddingLarge;
            lblPrivacyPolicy.FontSize = Styling.SmallFont;
            imgPrivacyPolicy.HeightRequest = iconHeight;

            pnlSubscribe.Padding = paddingLarge;
            lblSubscribe.FontSize = Styling.SmallFont;
            imgSubscribe.HeightRequest = iconHeight;
        }

	    private void _LoadData()
	    {
	        // The view model gets the two switch controls themselves rather than their values.
	        BindingContext = new SettingsViewModel(chkServiceAlerts, chkAlwaysCalculate);

	        Title = "Settings";

            NavigationPage.SetBackButtonTitle(this, "Back");

            // The service-alert switch starts from the stored setting in ServiceManager.
            chkServiceAlerts.IsToggled = ServiceManager.ServiceAlertsEnabled;

            lblService.Text = "Service";
            lblServiceAlerts.Text = "Service Alerts";
            lblAlwaysCalculate.Text = "Always Open Calculator";

            lblShare.Text = "Share";
            lblRateReview.Text = "Rate/Review";
            lblTellAFriend.Text = "Tell a Friend";
            lblSendFeedback.Text = "Send Feedback";

            lblLegal.Text = "Legal";
            lblAbout.Text = "About";
            lblApplicationVersion.Text = "Version";
            lblTermsOfUse.Text = "Terms of Use";
            lblPrivacyPolicy.Text = "Privacy Policy";

            lblSubscribe.Text = "Subscribe for News";
        }

        /// <summary>
        /// Uses the orientation passed with the event rather than reading App.Device.Orientation
        /// again.
        /// </summary>
        private void _OnDeviceRotated(int newOrientation)
        {
            _LayoutElements(newOrientation, App.Device.Density);
        }

        private void _OnSizeChanged(object sender, EventArgs args)
        {
            // The handler unsubscribes itself before laying out, so this runs only on the first
            // size change, once a real height is known.
            SizeChanged -= _OnSizeChanged;

            _LayoutElements(App.Device.Orientation, App.Device.Density);
        }

        private void _HelpTapped(object sender, EventArgs e)
        {
            // Both middle arguments are null, and "Ok" is the only button label given.
            App.Popup.Show("Service Alerts", "Service alerts are notifications regarding changes or disruptions to service.", null, null, "Ok");

        }
    }
}
