using System;
using Xamarin.Essentials;
using Xamarin.Forms;

using VelraDor.Data;
using VelraDor.Interfaces;

namespace VelraDor.Pages {
    public partial class VersionPage : ContentPage {
        // Class constructors
        public VersionPage() {
            InitializeComponent();
            _WireEvents();
            _LoadData();
        }

        // Class methods
        // ModalDone - Called when the user taps the done button
        public void ModalDone() {
            App.NavStack.PopModalAsync(true);
        }

        // Page functions
        protected override void OnAppearing() {
            Analytics.TrackPage("Version", "VersionPage");
            base.OnAppearing();
            // Handlers are attached here and detached in OnDisappearing, so a hidden page never
            // reacts to rotation or back presses and a reappearing page does not get them twice.
            App.Device.OnOrientationChanged += _OnDeviceRotated;
            App.Device.OnBackButtonPressed += _OnBackButtonPressed;
            // On Android the page Height stays -1 until the first layout pass, so layout waits for
            // SizeChanged; iOS lays out at once.
            if(Device.RuntimePlatform == Device.iOS || (Device.RuntimePlatform == Device.Android && this.Height != -1)) {
                _LayoutElements(App.Device.Orientation, App.Device.Density);
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            App.Device.OnOrientationChanged -= _OnDeviceRotated;
            App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
        }

        // _LayoutElements - Performs the layout calculations this page
        private void _LayoutElements(int orientation, double fontScale) {
            // Only iOS screens with an aspect ratio under 0.5 count as small; they get 8 extra
            // units of footer height in either orientation.
            bool smallDevice = Device.RuntimePlatform == Device.iOS && App.Device.AspectRatio < 0.5;
            row1.Height = new GridLength(1, GridUnitType.Star);
            // Portrait picks the portrait footer height, any other value the landscape one.
            row2.Height = new GridLength((orientation == Orientations.Portrait ? Styling.FooterHeightPortrait + (smallDevice ? 8 : 0) : Styling.FooterHeightLandscape + (smallDevice ? 8 : 0)), GridUnitType.Absolute);

            // The agency name starts 10% of the screen height down, e.g. 80 DIP on an 800 DIP
            // screen.
            lblDept1.Margin = new Thickness(0, App.Device.ScreenHeightDIP * 0.1, 0, 0);
            lblAppTitle.FontSize = Styling.LargeFont;
            lblAppVersion.FontSize = Styling.SmallFont;
            lblDept1.FontSize = Styling.SmallFont;
            lblDept2.FontSize = Styling.SmallFont;
            lblCopyright.FontSize = Styling.TinyFont;

            double footerIconSize = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;
            btnDoneImage.HeightRequest = footerIconSize;
            btnDoneLabel.FontSize = Styling.FooterBarTextSize;
            btnDoneLabel.TextColor = Styling.White;
            btnDoneLabel.Margin = Styling.FooterBarTextMargin;
        }

        // _WireEvents - Attaches actions to events
        private void _WireEvents() {
            // Only Android waits for the first size change before its first layout; see
            // OnAppearing.
            if(Device.RuntimePlatform == Device.Android) {
                this.SizeChanged += _OnSizeChanged;
            }

            tapDoneButton.Command = new Command(ModalDone);
        }

        // _LoadData - Sets the text shown on this page
        private void _LoadData() {
            this.Title = "Version";
            // The title shown differs between Android and iOS.
            lblAppTitle.Text = Device.RuntimePlatform == Device.Android ? "VelraDor" : "Wa Sales Tax";
            lblAppVersion.Text = App.Device.AppVersion;
            lblDept1.Text = "Bellanex State";
            lblDept2.Text = "Department of Revenue";
            // The end year is read from the device clock when the page is built.
            lblCopyright.Text = "© 2012 - " + DateTime.Now.Year.ToString();
            btnDoneLabel.Text = "Done";
        }

        // _OnBackButtonPressed
        private void _OnBackButtonPressed() {
            // The dedicated close button will handle it
        }

        // _OnDeviceRotated - Triggered by the device rotating and the event being fired
        private void _OnDeviceRotated(int newOrientation) {
            _LayoutElements(newOrientation, App.Device.Density);
        }

        // _OnSizeChanged - Handles the recalculation of page UI elements… set large/small fonts, dynamically size things, etc..
        private void _OnSizeChanged(object sender, EventArgs args) {
            // Detached at once so this runs only for the first size change; later layout changes
            // come from the rotation event.
            this.SizeChanged -= _OnSizeChanged;

            _LayoutElements(App.Device.Orientation, App.Device.Density);
        }
    }
}
