/*
 * Lets the user enter a taxable amount for the location being edited, or else the current one, and
 * shows the resulting tax rate, tax and total. Each keystroke writes the amount straight onto that
 * location. The constructor wires events before loading the starting values, and layout runs on
 * appearing, on rotation and, on Android, on the first size change. A back press puts back the
 * amount remembered at load. A done action closes the page once the button reads Save; otherwise
 * it first unlocks the amount field.
 */
using System;
using Xamarin.Forms;
using VelraDor.Data;
using VelraDor.Interfaces;

namespace VelraDor.Pages {
    public partial class CalculatePage : ContentPage {

        private const int PortraitOrientation = Orientations.Portrait;

        /// <summary>
        /// Amount the location held when the page loaded. _OnBackButtonPressed writes it back, so
        /// leaving by back undoes the live edits made in _AmountTaxedChanged.
        /// </summary>
        private double OriginalTaxedAmt;


        #region *** Constructor ***
        public CalculatePage() {
            InitializeComponent();
            _WireEvents();
            _LoadData();
        }
        #endregion


        #region *** Event Handlers ***
        protected override void OnAppearing() {
            Analytics.TrackPage("Calculate Tax", "CalculatePage");
            base.OnAppearing();
            // Attached here and detached in OnDisappearing, so only a visible page reacts to
            // rotation and back presses.
            App.Device.OnOrientationChanged += _OnDeviceRotated;
            App.Device.OnBackButtonPressed += _OnBackButtonPressed;
            // On Android, layout waits until Height is no longer -1, meaning the page has been
            // measured; until then _OnSizeChanged does the first layout.
            if ((Device.RuntimePlatform == "iOS") || ((Device.RuntimePlatform == "Android") && (Height != -1))) 
                _LayoutElements(App.Device.Orientation, App.Device.Density);
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            App.Device.OnOrientationChanged -= _OnDeviceRotated;
            App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
        }

        private void _OnBackButtonPressed() {
            _GetCurrentLocation().TaxedAmount = OriginalTaxedAmt;
        }

        private void _DoSave() {
            // Passes btnSave as the sender, so Save closes the page only when its text reads Save;
            // with Edit or blank text it unlocks the field instead.
            _DoneClicked(btnSave, null);
        }


        private void _DoneClicked(object sender, EventArgs e) {
            // A press from pnlDone always closes. Otherwise a first press on a locked amount
            // enables the field and relabels the button, and a second press closes.
            if ((btnSave.Text == "Save") || (sender == pnlDone))
                App.NavStack.PopAsync();
            else {
                txtTaxedAmount.IsEnabled = true;
                btnSave.Text = "Save";
            }
        }


        private void _AmountTaxedChanged(object sender, TextChangedEventArgs e) {
            var loc = _GetCurrentLocation();
            var amt = e.NewTextValue.Trim();
            // The placeholder text, "0", text that fails to parse and a parsed zero all store 0.
            // For example, "abc" stores 0 rather than leaving the old amount.
            if ((amt == txtTaxedAmount.Placeholder) || (amt == "0") || (!Location.ParseCurrencyAsDouble(amt, out double amtTaxed)) || (amtTaxed == 0))
                loc.TaxedAmount = 0;
            else
                loc.TaxedAmount = amtTaxed;

            // The labels are re-read from the location's formatted values after every change, so
            // they follow the amount just stored.
            lblSalesTaxRate.Text = loc.SalesTaxRateFormatted;
            lblSalesTaxRateValue.Text = loc.TaxAmountFormatted;
            lblTotalAmountValue.Text = loc.TotalAmountFormatted;

            // Any edit makes the button read Save, so the next done action closes the page.
            btnSave.Text = "Save";
        }

        private void _CompletedTaxedAmount(object sender, EventArgs e) {
            _DoneClicked(sender, e);
        }

        private async void _LocationHelpTapped(object sender) {
            await App.Popup.Show("Partial Match",
                "We were unable to find an exact match. There may be multiple location codes and rates per zip code. " +
                "Enter a full street address, city, and zip code to get the correct tax rate.", null, null, "Ok");
        }
        #endregion


        #region *** Implementation ***
        private void _WireEvents() {
            if (Device.RuntimePlatform == "Android")
                SizeChanged += _OnSizeChanged;

            // Control events
            txtTaxedAmount.TextChanged += _AmountTaxedChanged;
            txtTaxedAmount.Completed += _CompletedTaxedAmount;
            tapDoneButton.Tapped += _DoneClicked;

            // Menu bar events
            btnSave.Command = new Command(_DoSave);

            // The help tap is wired only for a partial match, of the same location that
            // _LayoutElements shows.
            if (!_GetCurrentLocation().IsAddressMatch)
                tapLocationHelp.Command = new Command(_LocationHelpTapped);

        }


        private void _LayoutElements(int orientation, double fontScale) {
            // Some handsets that have taller aspect ratios need bigger table margins on iOS
            bool isNotchedDevice = Device.RuntimePlatform == "iOS" && App.Device.AspectRatio < 0.5;

            pnlPage.WidthRequest = App.Device.ScreenWidthDIP * 0.8;
            // Footer row height by orientation, plus 8 on iOS screens whose aspect ratio is under
            // 0.5.
            row2.Height = new GridLength(orientation == PortraitOrientation ? Styling.FooterHeightPortrait + (isNotchedDevice ? 8 : 0) : Styling.FooterHeightLandscape + (isNotchedDevice ? 8 : 0));

            // The top margin is a share of screen height: 0.05 on Android or 0.15 elsewhere in
            // portrait, and 0.01 or 0.075 in landscape. The bottom margin is 0.05 in portrait and
            // 0.01 in landscape. On an 800 DIP high iOS screen in portrait, that gives a top of
            // 120 and a bottom of 40.
            pnlLocation.Margin = new Thickness(0, orientation == PortraitOrientation ? Device.RuntimePlatform == "Android" ? App.Device.ScreenHeightDIP * 0.05 : App.Device.ScreenHeightDIP * 0.15 : Device.RuntimePlatform == "Android" ? App.Device.ScreenHeightDIP * 0.01 : App.Device.ScreenHeightDIP * 0.075, 0, App.Device.ScreenHeightDIP * (orientation == PortraitOrientation ? 0.05 : 0.01));
            lblLocation.FontSize = Styling.LittleFont;

            if (_GetCurrentLocation().IsAddressMatch) {
                lblLocation.TextColor = Styling.DarkText;
                helpButton.IsVisible = false;
            } else {
                lblLocation.TextColor = Styling.Black;
                // For a partial match, the panel height is set to one line of LittleFont, measured
                // with "?".
                pnlLocation.HeightRequest = App.Device.CalculateHeight("?", Styling.LittleFont);
                helpButton.IsVisible = true;
            }

            // The same value serves as both margin and row spacing: 1% of screen height in
            // portrait and 0.5% in landscape, so 8 or 4 on an 800 DIP screen.
            var verticalMargin = (App.Device.ScreenHeightDIP * (orientation == PortraitOrientation ? 0.01 : 0.005));
            gridResults.Margin = new Thickness(0, verticalMargin, 0, 0);
            gridResults.RowSpacing = verticalMargin;

            // Tax and Total rows
            txtTaxedAmount.FontSize = Styling.SmallFont;
            txtTaxedAmount.Placeholder = "Enter Taxable Amount";

            lblSalesTaxRate.FontSize = Styling.SmallFont;
            lblSalesTaxRate.LineBreakMode = LineBreakMode.NoWrap;

            lblSalesTaxRateLabel.FontSize = Styling.SmallFont;
            lblSalesTaxRateLabel.LineBreakMode = LineBreakMode.NoWrap;

            lblSalesTaxRateValue.FontSize = Styling.SmallFont;
            lblSalesTaxRateValue.LineBreakMode = LineBreakMode.NoWrap;

            lblTotalAmountLabel.FontSize = Styling.SmallFont;
            lblTotalAmountLabel.LineBreakMode = LineBreakMode.NoWrap;

            lblTotalAmountValue.FontSize = Styling.SmallFont;
            lblTotalAmountValue.LineBreakMode = LineBreakMode.NoWrap;

            // Footer bar buttons
            var iconSize = orientation == PortraitOrientation ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;

            btnDoneImage.HeightRequest = iconSize;
            btnDoneLabel.Margin = Styling.FooterBarTextMargin;
            btnDoneLabel.FontSize = Styling.FooterBarTextSize;
            btnDoneLabel.TextColor = Styling.White;

        }


        private void _LoadData() {
            BackgroundColor = Styling.WindowBackground;

            var loc = _GetCurrentLocation();

            // Remember incoming amount taxed in case canceling out so we can set it back
            OriginalTaxedAmt = loc.TaxedAmount;

            Title = "Calculate Tax";
            lblLocation.Text = loc.FoundLocation;

            // Nav bar
            lblTotalAmountLabel.Text = "Total:  ";
            // Yields "Tax Rate:  ".
            lblSalesTaxRateLabel.Text = "Sales Tax Rate".Replace("Sales ", "") + ":  ";

            btnDoneLabel.Text = "Done";

            // Amount taxed
            if (loc.TaxedAmount == 0) {
                txtTaxedAmount.Text = "";
                btnSave.Text = "";
            } else {
                // Setting Text raises TextChanged, which is already wired and stores the amount
                // while setting the button to Save. The button text is therefore assigned after
                // it, giving Edit here, or blank for a zero amount.
                txtTaxedAmount.Text = Convert.ToDecimal(loc.TaxedAmount).ToString("c");
                btnSave.Text = "Edit";
                txtTaxedAmount.IsEnabled = false;
            }

        }


        private VelraDor.Data.Location _GetCurrentLocation() {
            // An editing location takes precedence over the current one.
            return ((App)Application.Current).EditingLocation ?? ((App)Application.Current).CurrentLocation;
        }

        #endregion

        #region *** Platform Specific ***
        private void _OnDeviceRotated(int newOrientation) {
            _LayoutElements(newOrientation, App.Device.Density);
        }

        /// <summary>
        /// Wired only on Android, and it removes itself, so it runs once.
        /// </summary>
        private void _OnSizeChanged(Object sender, EventArgs args) {
            // Need to unwire after changing page margins because 
            // it causes OnSizeChanged to fire again
            SizeChanged -= _OnSizeChanged;
            _LayoutElements(App.Device.Orientation, App.Device.Density);
        }
        #endregion
    }
}
