/*
 * Shows the tax details of one location and lets the user save, share, map, refresh or calculate
 * tax for it. The location comes from the app's EditingLocation, or CurrentLocation when no edit
 * is pending. _LoadData copies that location into the controls, and _LayoutElements sizes and
 * places them for the device's orientation. The Do* methods run the footer and save buttons.
 * DoSave and DoRefresh write back into the shared App state and the navigation stack. The page
 * title "Tax Details", set in _LoadData, is what DoSave searches for in the stack.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Controls;
using VelraDor.Data;
using VelraDor.Interfaces;

namespace VelraDor.Pages
{
    public partial class DetailsPage : ContentPage
    {
        /// <summary>
        /// Builds the page. InitializeComponent must run first, because _WireEvents and _LoadData
        /// use the controls that the XAML creates.
        /// </summary>
        public DetailsPage()
        {
            InitializeComponent();

            _WireEvents();
            _LoadData();
        }

        public async void DoSave()
        {
            // The save button has two modes, chosen by its caption. While it reads "Edit", a tap
            // only unlocks the title box and turns it into a Save button. Nothing is stored until
            // the next tap.
            if (btnSave.Text == "Edit")
            {
                txtItemTitle.IsEnabled = true;
                btnSave.Text = "Save";
                return;
            }

            Location location = _GetCurrentLocation();

            if (string.IsNullOrEmpty(location.Title))
            {
                // An empty or null title brings up a popup. A result of "true" puts focus in the
                // title box and leaves without saving. Any other result saves the location as
                // "Untitled".
                string buttonTapped = await App.Popup.Show(
                    "No Title Entered",
                    "You have not entered a title. Tap 'Revise' to enter a title or 'Continue' to label as 'Untitled'.",
                    "Revise",
                    "Continue",
                    null
                );
                if (buttonTapped == "true")
                {
                    txtItemTitle.Focus();
                    return;
                }
                location.Title = "Untitled";
            }

            App.Database.SaveLocation(location);

            // A pending edit becomes the app's current location and is then cleared. After that,
            // _GetCurrentLocation falls back to CurrentLocation.
            if (((App)Application.Current).EditingLocation != null)
            {
                ((App)Application.Current).CurrentLocation = ((App)Application.Current).EditingLocation;
                ((App)Application.Current).EditingLocation = null;
            }

            string currentTitle = null;
            Page detailsPage = null;

            // Walks the stack from top to bottom. It keeps the lowest "Tax Details" page it finds
            // and removes every page that is neither the home page nor a details page. Example:
            // [Home, Search, Tax Details] becomes [Home, Tax Details]. A ListPage is then inserted
            // to give [Home, ListPage, Tax Details], and the pop leaves the list showing.
            for (int i = App.NavStack.NavigationStack.Count - 1; i > -1; i--)
            {
                currentTitle = App.NavStack.NavigationStack[i].Title;
                if (currentTitle == "Tax Details")
                {
                    detailsPage = App.NavStack.NavigationStack[i];
                }
                if (currentTitle != Strings.HomePageTitle &&
                    currentTitle != "Tax Details")
                {
                    App.NavStack.RemovePage(App.NavStack.NavigationStack[i]);
                }
            }

            if (detailsPage != null)
            {
                App.NavStack.InsertPageBefore(new ListPage(), detailsPage);
            }

            await App.NavStack.PopAsync();
        }

        public async void DoSend()
        {
            // Shares the location's text body through the platform's ISharing service. When the
            // device cannot share text, a popup is shown instead.
            ISharing sharingDevice = DependencyService.Get<ISharing>();

            if (sharingDevice.CanShareText)
            {
                sharingDevice.ShareText("WA Sales Tax Rate", "WA Sales Tax Rate", _GetCurrentLocation().TextBody, null);
            }
            else
            {
                await App.Popup.Show(string.Empty, "Email unavailable", null, null, "Ok");
            }
        }

        public async void DoCalculate()
        {
            // do nothing if already visible
            if (App.NavStack.NavigationStack[App.NavStack.NavigationStack.Count - 1].Title == "Calculate Tax")
            {
                return;
            }

            var page = new CalculatePage();
            // When the calculation page closes, the details are reloaded from the shared location.
            // For a current rate, the page also switches to Save mode so the user can store the
            // result.
            page.Disappearing += (sender, e) =>
            {
                _LoadData();

                if (_GetCurrentLocation().IsCurrentRate())
                {
                    btnSave.Text = "Save";
                    txtItemTitle.IsEnabled = true;
                }
            };

            await App.NavStack.PushAsync(page);
        }

        public async void DoMap()
        {
            // do nothing if already visible
            if (App.NavStack.NavigationStack[App.NavStack.NavigationStack.Count - 1].Title == "Map")
            {
                return;
            }

            await App.NavStack.PushAsync(new MapPage());
        }

        /// <summary>
        /// Asks the location service again for the location on screen. The user's own title and
        /// address fields are kept on the result, while the returned rate data replaces the old
        /// values.
        /// </summary>
        public async void DoRefresh()
        {
            Location mostRecentSearch = _GetCurrentLocation();

            string url;
            // A nonzero search latitude or longitude chooses a coordinate lookup built from the
            // found coordinates. Otherwise the lookup uses the found street, city and zip. Only
            // the coordinate branch sends an analytics event.
            if (0.0 != mostRecentSearch.SearchLatitude || 0.0 != mostRecentSearch.SearchLongitude)
            {
                Analytics.TrackEvent("DetailsPage", "App", "RefreshLocation", JsonConvert.SerializeObject(mostRecentSearch));
                url = App.Webservice.URLCoordinates(mostRecentSearch.FoundLatitude, mostRecentSearch.FoundLongitude);
            }
            else
            {
                url = App.Webservice.URLAddress(mostRecentSearch.FoundStreet, mostRecentSearch.FoundCity, mostRecentSearch.FoundZip);
            }

            // The wait indicator is made visible only for the length of the service call and is
            // hidden again once the controls are reloaded.
            waitIndicator.IsRunning = true;
            waitIndicator.Opacity = 1.0;
            await App.Webservice.CallLocationService(url);

            App app = (App)Application.Current;

            Location refreshedLocation = App.Webservice.CurrentLocation;

            // These fields are copied from the previous search onto the returned location, so the
            // service result cannot overwrite the title, match flag, address or coordinates.
            refreshedLocation.Title = mostRecentSearch.Title;
            refreshedLocation.IsAddressMatch = mostRecentSearch.IsAddressMatch;
            refreshedLocation.FoundStreet = mostRecentSearch.FoundStreet;
            refreshedLocation.FoundZip = mostRecentSearch.FoundZip;
            refreshedLocation.FoundCity = mostRecentSearch.FoundCity;
            refreshedLocation.FoundJurisdiction = mostRecentSearch.FoundJurisdiction;
            refreshedLocation.FoundCounty = mostRecentSearch.FoundCounty;
            refreshedLocation.FoundLatitude = mostRecentSearch.FoundLatitude;
            refreshedLocation.FoundLongitude = mostRecentSearch.FoundLongitude;
            refreshedLocation.FoundLocation = mostRecentSearch.FoundLocation;
            // Sets both CurrentLocation and EditingLocation. _LoadData then shows the refreshed
            // location, and a later DoSave promotes and stores it.
            app.CurrentLocation = refreshedLocation;
            app.EditingLocation = refreshedLocation;

            _LoadData();

            waitIndicator.Opacity = 0.0;
            waitIndicator.IsRunning = false;

            bool calculateTax = false;
            // The stored property is read under the key "AlwaysCaclulateProperty" as it stands.
            // When the key is missing, calculateTax stays false and the calculation page does not
            // open.
            if (Application.Current.Properties.ContainsKey("AlwaysCaclulateProperty"))
            {
                calculateTax = Convert.ToBoolean(Application.Current.Properties["AlwaysCaclulateProperty"]);
            }

            if (calculateTax) { DoCalculate(); }
        }

        protected override void OnAppearing()
        {
            Analytics.TrackPage("Tax Details", "DetailsPage");
            base.OnAppearing();

            // Device events are attached while the page is visible and detached in OnDisappearing.
            // Repeated appearances therefore do not stack duplicate handlers.
            App.Device.OnOrientationChanged += _OnDeviceRotated;
            App.Device.OnBackButtonPressed += _OnBackButtonPressed;

            // On Android the page may not be measured yet, and then Height is -1. In that case the
            // first layout is left to the one-shot SizeChanged handler wired in _WireEvents.
            if (Device.RuntimePlatform == "iOS" || (Device.RuntimePlatform == "Android" && this.Height != -1))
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

        void _OnBackButtonPressed() { }

        void _OnTitleChanged(object sender, TextChangedEventArgs args)
        {
            // Writes each edit straight into the shared location, so DoSave sees the typed title
            // without reading the text box.
            _GetCurrentLocation().Title = args.NewTextValue;
        }

        private void _WireEvents()
        {
            // Only Android uses SizeChanged for the first layout. _OnSizeChanged detaches itself
            // after its first call.
            if (Device.RuntimePlatform == "Android")
            {
                SizeChanged += _OnSizeChanged;
            }

            txtItemTitle.TextChanged += _OnTitleChanged;
            txtItemTitle.Completed += (sender, e) => {
            };

            // The help tap is wired only for partial matches of the location this page shows, and
            // only once at construction. A location that later changes to a partial match gets no
            // help popup, although its icon is shown.
            if (false == _GetCurrentLocation().IsAddressMatch)
            {
                tapLocationHelp.Command = new Command(_LocationHelpTapped);
            }

            // Each footer button runs one of the public Do* methods through a Command.
            btnSave.Command = new Command(DoSave);
            btnCalculateCommand.Command = new Command(DoCalculate);
            btnSendCommand.Command = new Command(DoSend);
            btnMapCommand.Command = new Command(DoMap);
            btnRefresh.Command = new Command(DoRefresh);
        }

        private void _LayoutElements(int orientation, double fontScale)
        {
            // The footer row height depends on orientation, plus 8 extra on iPhone X.
            row2.Height = orientation == Orientations.Portrait ?
                Styling.FooterHeightPortrait + (Styling.IsIPhoneX ? 8 : 0) :
                Styling.FooterHeightLandscape + (Styling.IsIPhoneX ? 8 : 0);

            Location location = _GetCurrentLocation();

            pnlResultData.WidthRequest = App.Device.ScreenWidthDIP * 0.9;
            // In landscape the screen width value is used as the height. Margins below are 1% of
            // it, for example 800 gives a top margin of 8.
            double screenHeight = orientation == Orientations.Portrait ? App.Device.ScreenHeightDIP : App.Device.ScreenWidthDIP;

            pnlItemTitle.Margin = new Thickness(0, screenHeight * 0.010, 0, 0);
            pnlItemTitle.WidthRequest = App.Device.ScreenWidthDIP * 0.9;
            txtItemTitle.FontSize = Styling.SmallFont;

            pnlLocation.Margin = new Thickness(0, screenHeight * 0.010, 0, 0);
            // An exact address match hides the help icon. A partial match shows the icon and sizes
            // the location panel to the height of a "?" in the small font.
            if (location.IsAddressMatch)
            {
                lblLocation.TextColor = Styling.DarkText;
                helpButton.IsVisible = false;
            }
            else
            {
                lblLocation.TextColor = Styling.Black;
                pnlLocation.HeightRequest = App.Device.CalculateHeight("?", Styling.LittleFont);
                helpButton.IsVisible = true;
            }

            // The negative top margin of -7 pulls each detail row up against the row above it.
            var overlapMargins = new Thickness(0, -7, 0, 0);

            pnlConfirmationCode.Margin = overlapMargins;
            pnlEffectiveDates.Margin = overlapMargins;
            pnlTaxableAmount.Margin = overlapMargins;
            pnlTaxDue.Margin = overlapMargins;
            pnlTotal.Margin = overlapMargins;

            pnlCity.Margin = overlapMargins;
            pnlCounty.Margin = overlapMargins;
            pnlTribe.Margin = overlapMargins;

            lblSalesTaxRateLabel.Margin = new Thickness(0, 8, 0, 0);

            // The rate value is pulled up under its label by a platform-specific amount: 18 on
            // Android and 15 on iOS. Other platforms keep the margin from the XAML.
            if (Device.RuntimePlatform == "Android")
            {
                lblSalesTaxRateValue.Margin = new Thickness(0, -18, 0, 7);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                lblSalesTaxRateValue.Margin = new Thickness(0, -15, 0, 7);
            }


            // Detail rows use 90% of the small font, so a LittleFont of 14 gives 12.6.
            double subFontSize = Styling.LittleFont * 0.9;

            lblLocation.FontSize = Styling.LittleFont;
            lblSalesTaxRateLabel.FontSize = Styling.TinyFont;
            lblSalesTaxRateValue.FontSize = Styling.XXLargeFont;
            lblLocationCodeLabel.FontSize = subFontSize;
            lblLocationCodeLabel.FontAttributes = FontAttributes.Bold;
            lblLocationCodeValue.FontSize = subFontSize;
            lblConfirmationCodeLabel.FontSize = subFontSize;
            lblConfirmationCodeLabel.FontAttributes = FontAttributes.Bold;
            lblConfirmationCodeValue.FontSize = subFontSize;
            lblEffectiveDatesLabel.FontSize = subFontSize;
            lblEffectiveDatesLabel.FontAttributes = FontAttributes.Bold;
            lblEffectiveDatesValue.FontSize = subFontSize;
            lblCityLabel.FontSize = subFontSize;
            lblCityLabel.FontAttributes = FontAttributes.Bold;
            lblCityValue.FontSize = subFontSize;
            lblCountyLabel.FontSize = subFontSize;
            lblCountyLabel.FontAttributes = FontAttributes.Bold;
            lblCountyValue.FontSize = subFontSize;
            lblTribeLabel.FontSize = subFontSize;
            lblTribeLabel.FontAttributes = FontAttributes.Bold;
            lblTribeValue.FontSize = subFontSize;
            lblTaxedAmountLabel.FontSize = subFontSize;
            lblTaxedAmountLabel.FontAttributes = FontAttributes.Bold;
            lblTaxedAmountValue.FontSize = subFontSize;
            lblTaxLabel.FontSize = subFontSize;
            lblTaxLabel.FontAttributes = FontAttributes.Bold;
            lblTaxValue.FontSize = subFontSize;
            lblTotalLabel.FontSize = subFontSize;
            lblTotalLabel.FontAttributes = FontAttributes.Bold;
            lblTotalValue.FontSize = subFontSize;
            // Keeps the tribe label at least as wide as the measured text "Tribe: " at its font
            // size.
            lblTribeLabel.MinimumWidthRequest = App.Device.CalculateWidth("Tribe: ", lblTribeLabel.FontSize);

            double lowerIconSize = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;

            btnCalculateImage.HeightRequest = lowerIconSize;
            btnCalculateLabel.Margin = Styling.FooterBarTextMargin;
            btnCalculateLabel.FontSize = Styling.FooterBarTextSize;
            btnCalculateLabel.TextColor = Color.White;
            // The calculate button is offered only for a rate that is still current.
            pnlCalculate.IsVisible = location.IsCurrentRate();

            btnShareImage.HeightRequest = lowerIconSize;
            btnShareLabel.Margin = Styling.FooterBarTextMargin;
            btnShareLabel.FontSize = Styling.FooterBarTextSize;
            btnShareLabel.TextColor = Styling.White;

            btnRefreshImage.HeightRequest = lowerIconSize;
            btnRefreshLabel.Margin = Styling.FooterBarTextMargin;
            btnRefreshLabel.FontSize = Styling.FooterBarTextSize;
            btnRefreshLabel.TextColor = Styling.White;

            btnMapImage.HeightRequest = lowerIconSize;
            btnMapLabel.Margin = Styling.FooterBarTextMargin;
            btnMapLabel.FontSize = Styling.FooterBarTextSize;
            btnMapLabel.TextColor = Styling.White;
        }

        private void _LoadData()
        {
            Location location = _GetCurrentLocation();

            // Other code finds this page by the title "Tax Details". DoSave and the calculate and
            // map checks compare against it, so changing it would break their stack handling.
            Title = "Tax Details";
            NavigationPage.SetBackButtonTitle(this, "Back");
            BackgroundColor = Styling.WindowBackground;

            // Setting the text raises TextChanged, which writes the same title back into the
            // location.
            txtItemTitle.Text = location.Title;
            lblSalesTaxRateLabel.Text = location.IsCurrentRate() ? "Sales Tax Rate" : "Expired Tax Rate";
            lblLocation.Text = location.FoundLocation;
            lblSalesTaxRateLabel.TextColor = location.IsCurrentRate() ? location.EffectiveColor : location.NotEffectiveColor;
            lblSalesTaxRateValue.TextColor = location.IsCurrentRate() ? location.EffectiveColor : location.NotEffectiveColor;
            lblSalesTaxRateValue.Text = location.SalesTaxRateFormatted;

            lblLocationCodeValue.Text = location.LocationCode;
            lblConfirmationCodeValue.Text = location.ConfirmationCode;
            lblCityValue.Text = location.FoundJurisdiction;
            lblCountyValue.Text = location.FoundCounty;
            lblTribeValue.Text = string.IsNullOrWhiteSpace(location.Tribe) ? "No" : location.Tribe;
            lblEffectiveDatesLabel.TextColor = location.IsCurrentRate() ? location.EffectiveColor : location.NotEffectiveColor;
            lblEffectiveDatesValue.TextColor = location.IsCurrentRate() ? location.EffectiveColor : location.NotEffectiveColor;
            lblEffectiveDatesValue.Text = location.EffectiveDates;

            lblLocationCodeLabel.Text = "Location Code:";
            lblConfirmationCodeLabel.Text = "Confirmation Code:";
            lblEffectiveDatesLabel.Text = "Effective:";
            lblCityLabel.Text = "City:";
            lblCountyLabel.Text = "County:";
            lblTribeLabel.Text = "Tribe:";
            lblTaxedAmountLabel.Text = "Taxable Amount:";
            lblTaxLabel.Text = "Tax Due:";
            lblTotalLabel.Text = "Total:";

            // A zero taxed amount hides the whole totals panel. A nonzero amount fills in the
            // taxed amount, tax and total, then shows the panel.
            if (0 != location.TaxedAmount)
            {

                lblTaxedAmountValue.Text = location.TaxedAmountFormatted;
                lblTaxValue.Text = location.TaxAmountFormatted;
                lblTotalValue.Text = location.TotalAmountFormatted;

                pnlTaxTotals.IsVisible = true;
            }
            else
            {
                pnlTaxTotals.IsVisible = false;
            }

            btnCalculateLabel.Text = "Calculate";
            btnShareLabel.Text = "Share";
            btnRefreshLabel.Text = "Refresh";
            btnMapLabel.Text = "Map";

            // Refresh is offered only when the rate has expired.
            pnlRefresh.IsVisible = !location.IsCurrentRate();

            // An expired rate locks the title. A current rate with a title locks it behind the
            // Edit mode of the save button. A current rate without a title leaves it open for
            // typing.
            if (!location.IsCurrentRate())
            {
                txtItemTitle.IsEnabled = false;
            }
            else
            {
                if (!string.IsNullOrEmpty(location.Title))
                {
                    btnSave.Text = "Edit";
                    txtItemTitle.IsEnabled = false;
                }
                else
                {
                    txtItemTitle.IsEnabled = true;
                }
            }
        }

        private void _LocationHelpTapped(object sender)
        {
            // The popup is not awaited, so the handler returns while the popup is still open.
            App.Popup.Show(
                "Partial Match",
                "We were unable to find an exact match. There may be multiple location codes and rates per zip code. Enter a full street address, city, and zip code to get the correct tax rate.",
                null,
                null,
                "Ok"
            );
        }

        private Location _GetCurrentLocation()
        {
            // A pending edit takes priority over the last saved or searched location.
            return ((App)Application.Current).EditingLocation ?? ((App)Application.Current).CurrentLocation;
        }

        private void _OnDeviceRotated(int newOrientation)
        {
            // Lays the page out again for the new orientation, using the current density as the
            // font scale.
            _LayoutElements(newOrientation, App.Device.Density);
        }

        private void _OnSizeChanged(object sender, EventArgs args)
        {
            // Detaches itself first, so the layout runs on the first size change only. Later
            // changes are handled through orientation events.
            SizeChanged -= _OnSizeChanged;
            _LayoutElements(App.Device.Orientation, App.Device.Density);
        }
    }
}
