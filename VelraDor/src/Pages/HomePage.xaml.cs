/*
 * Runs the home search screen, where a user finds a rate either from the device's position or from
 * a typed street, city and zip. Both paths set SearchState, turn the tapped search button into a
 * cancel action, show the wait indicator, call App.Webservice.CallLocationService, copy its result
 * into the app's CurrentLocation and, for an accepted result code, push a DetailsPage.
 * _ResetSearch returns the buttons, indicator and SearchState to idle on every exit path. A cancel
 * tap only sets SearchState to Idle, so the running async method checks that state after its
 * awaits and drops late results; address searches also compare a SearchID counter. Layout is
 * recomputed from orientation and screen size on appearing, on rotation, and on the first Android
 * size change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Behaviors;
using VelraDor.Controls;
using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor.Models;
using VelraDor;

namespace VelraDor.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
		/// <summary>
		/// Compared by the tab handlers so a tap on the tab already shown does nothing, including
		/// no search reset.
		/// </summary>
		protected VelraDor.Models.TabState SelectedTab { get; set; }
		/// <summary>
		/// Idle means no search is running; the search methods read it after their awaits to tell
		/// whether the user cancelled meanwhile.
		/// </summary>
		protected VelraDor.Models.SearchingState SearchState { get; set; } = Models.SearchingState.Idle;
		/// <summary>
		/// Increments once per address search; only the search holding the latest value may show
		/// details or reset the UI.
		/// </summary>
		protected int SearchID;

		public HomePage()
		{
			InitializeComponent();
			_WireEvents();
			_LoadData();
		}

		/// <summary>
		/// Clears the app's EditingLocation each time the page shows, then subscribes to device
		/// events that OnDisappearing removes, so handlers do not pile up across repeated
		/// appearances.
		/// </summary>
		protected override void OnAppearing()
		{
            Data.Analytics.TrackPage("Home", "HomePage");

			base.OnAppearing();
			App thisApp = (App)Application.Current;
			thisApp.EditingLocation = null;

			App.Device.OnOrientationChanged += _OnDeviceRotated;
			App.Device.OnBackButtonPressed += _OnBackButtonPressed;

            // && binds tighter than ||, so iOS lays out on every appearance while Android does so
            // only once Height is no longer -1; before that, Android layout comes from the
            // SizeChanged handler wired in _WireEvents.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android && this.Height != -1)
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

		/// <summary>
		/// async void, so callers never await it and every failure has to be handled inside.
		/// Swapping the button command first makes a second tap call _ResetSearch, which cancels by
		/// setting SearchState to Idle.
		/// </summary>
		private async void _RunLocationSearch()
		{
			App.Log(">>>>> Xamarin.HomePage._RunLocationSearch Fired -> Is Executing On Main Thread: " + ThreadState.IsOnMainThread());

			SearchState = Models.SearchingState.LocationSearching;
			btnLocationSearchTapped.Command = new Command(() => _ResetSearch());
			lblLocationSearch.IsVisible = false;
			waitIndicator.IsRunning = true;
            waitIndicator.Opacity = 1;

            try
            {
                // The cached last known position is tried first; only when it is null does the
                // code wait for a fresh medium-accuracy fix limited to 10 seconds.
                Xamarin.Essentials.Location location = await Geolocation.GetLastKnownLocationAsync();

                if (location == null)
                {
                    App.Log(">>>>> Xamarin.HomePage._RunLocationSearch GetLastKnownLocationAsync returned null");

                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                    if (location == null)
                    {
                        App.Log(">>>>> Xamarin.HomePage._RunLocationSearch GetLocationAsync returned null");
                        // No position from either source ends the search here, and the null check
                        // below then skips the service call.
                        _ResetSearch();
                    }
                }

                // A search cancelled while the fix was coming makes no service call.
                if (location != null && SearchState != Models.SearchingState.Idle) 
                {
                    _OnLocationObtained(location);
                }

            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Each exception type is only logged, then the UI is reset so the search button
                // works again.
                App.Log($">>>>> Xamarin.HomePage._RunLocationSearch FeatureNotSupportedException: {fnsEx}");
                _ResetSearch();
            }
            catch (FeatureNotEnabledException fneEx)
            {
                App.Log($">>>>> Xamarin.HomePage._RunLocationSearch FeatureNotEnabledException: {fneEx}");
                _ResetSearch();
            }
            catch (PermissionException pEx)
            {
                App.Log($">>>>> Xamarin.HomePage._RunLocationSearch PermissionException: {pEx}");
                _ResetSearch();
            }
            catch (Exception ex)
            {
                App.Log($">>>>> Xamarin.HomePage._RunLocationSearch Exception: {ex}");
                _ResetSearch();
            }

        }

        private async void _RunAddressSearch()
		{
            try
            {
                App.Log(">>>>> Xamarin.HomePage._RunAddressSearch Fired -> Is Executing On Main Thread: " + ThreadState.IsOnMainThread());

                // Null entry text is treated as empty so the URL builder never receives null.
                string address = txtStreet.Text ?? "";
                string city = txtCity.Text ?? "";
                // A non-empty zipError means the zip was rejected; the method returns before any
                // search state changes, so the UI stays idle.
                string zip = _NormalizeZip(txtZip.Text ?? "", out string zipError); ;
                if (zipError.Length > 0)
                {
                    await App.Popup.Show("Invalid Zip", zipError);
                    return;
                }

                App.Log(">>>>> Xamarin.HomePage._RunAddressSearch Calling Location Service");

                SearchState = Models.SearchingState.AddressSearching;

                // Each address search takes a new id. After the awaited service call, a different
                // SearchID means a newer search started, so this older result is dropped and the
                // newer search keeps the busy state.
                int searchID = ++SearchID;

                var url = App.Webservice.URLAddress(address, city, zip);

                btnAddressSearchTapped.Command = new Command(() => _ResetSearch());

                waitIndicator.IsRunning = true;
                waitIndicator.Opacity = 1;

                // The service stores its result in App.Webservice.CurrentLocation, which is copied
                // into the app before the cancel and staleness check below.
                await App.Webservice.CallLocationService(url);
                App thisApp = (App)Application.Current;
                thisApp.CurrentLocation = App.Webservice.CurrentLocation;

                int returnCode = thisApp.CurrentLocation.ResultsCode;
                // Only result codes 0 to 3 count as an exact address match; 4 and 5 can still open
                // details but are flagged as not matched.
                thisApp.CurrentLocation.IsAddressMatch = returnCode < 4 && returnCode >= 0;

                // Cancelled or superseded: a superseded search returns without touching the UI,
                // because the newer search owns the indicator and buttons; only the current search
                // resets on cancel.
                if (SearchState == Models.SearchingState.Idle || searchID != SearchID)
                {
                    if (searchID == SearchID) _ResetSearch();
                    return;
                }

                // Code 5 asks the user. "Ok" keeps the code at 5 and opens details; a "false" or
                // "cancelled" reply sets -1 so the range test below fails and the search just
                // resets.
                if (returnCode == 5)
                {
                    var result = await App.Popup.Show("Partial Match", "Unable to find exact match. Tap 'Revise' to enter a full street address to find an exact match or 'Ok' to continue.", "Ok", "Revise");
                    if (result == "false" || result == "cancelled")
                    {
                        returnCode = -1;
                    }
                }
                else if (returnCode == 6)
                {
                    await App.Popup.Show(string.Empty, "Invalid Address");
                }
                else if (returnCode == 7)
                {
                    await App.Popup.Show(string.Empty, "Your current location is outside Washington state");
                }
                else if (returnCode == 9)
                {
                    await App.Popup.Show("Service Failure", "The app cannot connect to DOR at this time.");
                }

                // Details open only for codes 0 to 5, a record that is neither Cancelled nor
                // Failed, a search not cancelled during the popups, and one still holding the
                // latest SearchID.
                if (returnCode <= 5 && returnCode >= 0 && thisApp.CurrentLocation.RecordState != Data.Location.LocationRecordState.Cancelled && thisApp.CurrentLocation.RecordState != Data.Location.LocationRecordState.Failed && SearchState != Models.SearchingState.Idle && searchID == SearchID)
                {
                    DetailsPage detailsPage = new DetailsPage();                   
                    await App.NavStack.PushAsync(detailsPage);

                    try
                    {
                        // The setting is read from Application.Current.Properties under the key as
                        // spelled; a missing key means false. Failures here, such as a value
                        // Convert.ToBoolean cannot read, are only logged, so the details page
                        // stays pushed.
                        bool alwaysCalculate = false;
                        if (Application.Current.Properties.ContainsKey("AlwaysCaclulateProperty"))
                        {
                            alwaysCalculate = Convert.ToBoolean(Application.Current.Properties["AlwaysCaclulateProperty"]);
                        }

                        if (alwaysCalculate)
                        {
                            detailsPage.DoCalculate();
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log(">>>>> Xamarin.HomePage.DoAddress() -> Always Calculate Failure -> " + ex.Message);
                    }
                }

                // Reached after every outcome, popups and navigation included, so the buttons
                // always return to starting new searches.
                _ResetSearch();
            }
            catch (Exception ex)
            {
                // Any failure in the service call or result handling resets the UI before the
                // popup, so the user can retry while it is shown.
                _ResetSearch();
                App.Log(">>>>> Xamarin.HomePage.DoAddress() -> Address Service Failure -> " + ex.Message);
                await App.Popup.Show("Service Failure", "The app cannot connect to DOR at this time.");
            }
		}

		/// <summary>
		/// Called by _RunLocationSearch once a position is available. Unlike the address path it
		/// has no SearchID, and it relies on SearchState alone to detect a cancel.
		/// </summary>
		private async void _OnLocationObtained(Xamarin.Essentials.Location position)
		{
			App.Log(">>>>> Xamarin.HomePage._OnLocationObtained() - Latitude: " + position.Latitude + " Longitude: " + position.Longitude + ", IsFromMockProvider: " + position.IsFromMockProvider + ", Is Executing On Main Thread: " + ThreadState.IsOnMainThread());

			App thisApp = (App)Application.Current;
			try
			{
				// This checks the record left by the previous search, before the new call replaces
				// it; a Cancelled or Failed record stops the search without calling the service.
				if (thisApp.CurrentLocation.RecordState == Data.Location.LocationRecordState.Cancelled
					|| thisApp.CurrentLocation.RecordState == Data.Location.LocationRecordState.Failed)
				{
					App.Log(">>>>> Xamarin.HomePage._OnLocationObtained() - Invalid LocationRecordState: " + thisApp.CurrentLocation.RecordState.ToString());
					_ResetSearch();
					return;
				}

                // A position of exactly (0, 0) is treated as no fix and ends the search.
                if (position.Latitude == 0 && position.Longitude == 0)
                {
                    App.Log(">>>>> Xamarin.HomePage._OnLocationObtained() - Empty Latitude/Longitude (0, 0)");
                    _ResetSearch();
                    return;
                }


                var url = App.Webservice.URLCoordinates(position.Latitude, position.Longitude);

				await App.Webservice.CallLocationService(url);
				thisApp.CurrentLocation = App.Webservice.CurrentLocation;

                // Coordinate lookups are always flagged as an address match, whatever code comes
                // back.
                thisApp.CurrentLocation.IsAddressMatch = true;
                int returnCode = thisApp.CurrentLocation.ResultsCode;

                // Code 6 gives two messages: the out-of-state text when DebugHint contains
                // "outside state", otherwise "Invalid Address". The first test has to come first,
                // or the plain code-6 branch would catch both.
                if (returnCode == 6 && thisApp.CurrentLocation.DebugHint.Contains("outside state"))
                {
                    await App.Popup.Show(string.Empty, "Your current location is outside Washington state");
                }
                else if (returnCode == 6)
                {
                    await App.Popup.Show(string.Empty, "Invalid Address");
                }
                else if (returnCode == 7)
                {
                    await App.Popup.Show(string.Empty, "Your current location is outside Washington state");
                }
                else if (returnCode == 9)
                {
                    await App.Popup.Show("Service Failure", "The app cannot connect to DOR at this time.");
                }
                else if (returnCode <= 4 && returnCode >= 0 && thisApp.CurrentLocation.RecordState != Data.Location.LocationRecordState.Cancelled && thisApp.CurrentLocation.RecordState != Data.Location.LocationRecordState.Failed && SearchState != Models.SearchingState.Idle)
                {
                    DetailsPage detailsPage = new DetailsPage();
                    await App.NavStack.PushAsync(detailsPage);

                    try
                    {
                        bool alwaysCalculate = false;
                        if (Application.Current.Properties.ContainsKey("AlwaysCaclulateProperty"))
                        {
                            alwaysCalculate = Convert.ToBoolean(Application.Current.Properties["AlwaysCaclulateProperty"]);
                        }

                        if (alwaysCalculate)
                        {
                            detailsPage.DoCalculate();
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log(">>>>> Xamarin.HomePage.DoAddress() -> Always Calculate Failure -> " + ex.Message);
                    }
                }

                // Like the address path, every branch ends here and restores the idle UI.
                _ResetSearch();
			}
			catch (Exception ex)
			{
				App.Log(">>>>> Xamarin.HomePage._OnLocationObtained() Process Response Failed -> " + ex.Message);
			    _ResetSearch();
			}
			return;
		}

		private void _NavigateToListPage()
		{
			_ResetSearch();
			// The top of the navigation stack is checked by Title, so a tap while the list page is
			// already on top pushes no second copy.
			if (App.NavStack.NavigationStack[App.NavStack.NavigationStack.Count - 1].Title == "Saved Locations") { return; }
			App.NavStack.PushAsync(new ListPage());
		}

		private void _NavigateToSettingsPage()
		{
			_ResetSearch();
			// Same top-of-stack Title check as the list button, here for "Settings".
			if (App.NavStack.NavigationStack[App.NavStack.NavigationStack.Count - 1].Title == "Settings") { return; }
			App.NavStack.PushAsync(new SettingsPage());
		}

		/// <summary>
		/// Return in the street field moves focus to city, and return in city moves it to zip.
		/// </summary>
		private void _CompletedStreet(System.Object sender, System.EventArgs arg)
		{
			txtCity.Focus();
		}

		private void _CompletedCity(System.Object sender, System.EventArgs arg)
		{
			txtZip.Focus();
		}

		private void _CompletedZip(System.Object sender, System.EventArgs arg)
		{
		}

		private void _LocationTabSelected()
		{
			if (SelectedTab == TabState.LocationSearch) { return; }

			_ResetSearch();
			pnlLocationView.IsVisible = true;
			pnlAddressView.IsVisible = false;

			SelectedTab = TabState.LocationSearch;
			lblLocationTab.TextColor = Styling.WhiteText;
			lblLocationTab.BackgroundColor = Styling.Orange;
			lblAddressTab.TextColor = Styling.GreyText;
			lblAddressTab.BackgroundColor = Styling.TabGrey;
		}

		private void _AddressTabSelected()
		{
			if (SelectedTab == TabState.AddressSearch) { return; }
			_ResetSearch();
			Device.BeginInvokeOnMainThread(() => 
			{
				pnlAddressView.IsVisible = true;
				pnlLocationView.IsVisible = false;

				SelectedTab = TabState.AddressSearch;
				lblLocationTab.TextColor = Styling.GreyText;
				lblLocationTab.BackgroundColor = Styling.TabGrey;
				lblAddressTab.TextColor = Styling.WhiteText;
				lblAddressTab.BackgroundColor = Styling.Orange;
			});
		}


		/// <summary>
		/// Called once from the constructor. Android alone subscribes SizeChanged, which supplies
		/// its first layout. Every other tap target becomes a Command, and finishing the zip entry
		/// starts an address search.
		/// </summary>
		private void _WireEvents()
		{
			if (Device.RuntimePlatform == Device.Android) { SizeChanged += _OnSizeChanged; }
			txtStreet.Completed += _CompletedStreet;
			txtCity.Completed += _CompletedCity;
			txtZip.Completed += _CompletedZip;
			tapLocationTab.Command = new Command(() => _LocationTabSelected());
			tapAddressTab.Command = new Command(() => _AddressTabSelected());
			btnAddressSearchTapped.Command = new Command(() => _RunAddressSearch());
			btnLocationSearchTapped.Command = new Command(() => _RunLocationSearch());
			tapListButton.Command = new Command(() => _NavigateToListPage());
			tapSettingsButton.Command = new Command(() => _NavigateToSettingsPage());
			tapServiceAlerts.Command = new Command(() => _ShowServiceAlerts());
			txtZip.ReturnCommand = new Command(() => _RunAddressSearch());
            txtZip.Completed += (s, e) => _RunAddressSearch();
        }

		/// <summary>
		/// Sizes most controls from orientation and screen dimensions in DIP. Widths use the screen
		/// width in portrait but the screen height in landscape.
		/// </summary>
		private void _LayoutElements(int orientation, double fontScale)
		{
			App.Log(">>>>> Xamarin.HomePage.LayoutElements() Fired");
			this.BackgroundColor = Styling.WindowBackground;

			waitIndicator.Scale = 2;

			var alerts = ServiceManager.ServiceAlerts;
			// The alert row collapses to zero height when there are no alerts or alerts are
			// disabled, even if _LoadData filled the label earlier.
			if ((alerts == null) || (alerts.Count < 1) || (!ServiceManager.ServiceAlertsEnabled))
			{
				this.alertsRow.Height = 0;
				this.lblServiceAlerts.Text = "";
			}
			else
			{
				// The alert row is half the header height for the orientation, and newlines in the
				// combined text become spaces so it fits one row.
				this.alertsRow.Height = new GridLength(orientation == Orientations.Portrait ? Styling.HeaderHeightPortrait * 0.5 : Styling.HeaderHeightLandscape * 0.5, GridUnitType.Absolute);
				this.lblServiceAlerts.Text = ServiceManager.CombinedAlertText?.Replace("\n", " ");
			}

			row1.Height = new GridLength(orientation == Orientations.Portrait ? Styling.HeaderHeightPortrait : Styling.HeaderHeightLandscape, GridUnitType.Absolute);
			row3.Height = new GridLength(orientation == Orientations.Portrait ? Styling.FooterHeightPortrait : Styling.FooterHeightLandscape, GridUnitType.Absolute);

			lblLocationTab.FontSize = Styling.TinyFont;

			// The location tap panel is 30% of the current screen height, for example 240 DIP on
			// an 800-DIP-tall screen.
			pnlLocation.HeightRequest = Convert.ToDouble(App.Device.CurrentScreenHeightDIP) * 0.3;
			lblLocationSearch.BackgroundColor = Styling.WindowBackground;
			lblLocationSearch.TextColor = Styling.GreyText;
			lblLocationSearch.FontSize = Styling.TinyFont;

			lblCancelLocationSearch.TextColor = Styling.GreyText;
			lblCancelLocationSearch.FontSize = Styling.TinyFont;

			lblAddressTab.FontSize = Styling.TinyFont;

			lblAddressSearch.TextColor = Styling.Black;
			lblAddressSearch.FontSize = Styling.TinyFont;
			txtStreet.FontSize = Styling.SmallFont;
			txtCity.FontSize = Styling.SmallFont;
			lblState.FontSize = Styling.MediumFont;
			txtZip.FontSize = Styling.SmallFont;

			if (orientation == Orientations.Portrait)
			{
				// Only portrait screens taller than 480 DIP get a top margin of 5% of their height
				// above the address fields, for example 40 DIP at 800.
				if (App.Device.ScreenHeightDIP > 480)
				{
                    pnlAddressView.Margin = new Thickness(0, App.Device.ScreenHeightDIP * 0.05, 0, 0);
                }

                Thickness fieldMargin = new Thickness(0, App.Device.ScreenHeightDIP * 0.02, 0, 0);

                txtCity.Margin = fieldMargin;
				lblState.Margin = fieldMargin;
				txtZip.Margin = fieldMargin;
				btnAddressSearch.Margin = fieldMargin;

				// With a 400-DIP-wide screen: street 320, city 260, state 60, zip 320.
				var width = App.Device.ScreenWidthDIP;
				txtStreet.WidthRequest = width * 0.8;
				txtCity.WidthRequest = width * 0.65;
				lblState.WidthRequest = width * 0.15;
				txtZip.WidthRequest = width * 0.8;
			}
			else if (orientation == Orientations.Landscape)
			{
				pnlAddressView.Margin = Styling.NoMargin;

				// Landscape widths scale from the screen height, so a 400-DIP height gives street
				// 280, city 240, state 40, zip 280. The smaller field margins apply only up to 800
				// DIP.
				var height = App.Device.ScreenHeightDIP;
				if (height <= 800)
				{
					txtCity.Margin = Styling.AddressFieldMarginSmallLandscape;
					lblState.Margin = Styling.AddressFieldMarginSmallLandscape;
					txtZip.Margin = Styling.AddressFieldMarginSmallLandscape;
				}

				txtStreet.WidthRequest = height * 0.7;
				txtCity.WidthRequest = height * 0.6;
				lblState.WidthRequest = height * 0.1;
				txtZip.WidthRequest = height * 0.7;
			}

			// 40% of the screen width, clamped to 150–400 DIP: a 320-wide screen gets 150 rather
			// than 128, and a 1200-wide screen gets 400 rather than 480.
			var buttonWidth = App.Device.ScreenWidthDIP * 0.4;
			if (buttonWidth < 150) { buttonWidth = 150; }
			else if (buttonWidth > 400) { buttonWidth = 400; }
			btnAddressSearch.WidthRequest = buttonWidth;

			if (App.Device.ScreenHeightDIP > 480)
			{
			    // On screens taller than 480 DIP, vertical padding is a quarter of the measured
			    // height of "I" at the small font size; smaller screens get 1 DIP.
			    btnAddressSearch.Padding = new Thickness(0, App.Device.CalculateHeight("I", Styling.SmallFont) * 0.25);
            }
			else
			{
				btnAddressSearch.Padding = new Thickness(0, 1);
			}

			double imgSize = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;
			this.btnListImage.HeightRequest = imgSize;
			this.btnListLabel.FontSize = Styling.FooterBarTextSize;
			this.btnListLabel.TextColor = Styling.White;
			this.btnListLabel.Margin = Styling.FooterBarTextMargin;
			this.btnSettingsImage.HeightRequest = imgSize;
			this.btnSettingsLabel.FontSize = Styling.FooterBarTextSize;
			this.btnSettingsLabel.TextColor = Styling.White;
            this.btnSettingsLabel.Margin = Styling.FooterBarTextMargin;

        }

		/// <summary>
		/// Sets fixed titles and labels once, at construction. Alert text is joined with newlines
		/// here, but _LayoutElements later replaces or clears it.
		/// </summary>
		private void _LoadData()
		{
			this.Title = Strings.HomePageTitle;
		    NavigationPage.SetBackButtonTitle(this, "Search");
			lblLocationTab.Text = "Location";
			lblAddressTab.Text = "Address";
			lblCancelLocationSearch.Text = "Cancel";
			lblLocationSearch.Text = "Tap To Find Rate";
			lblAddressSearch.Text = "Search";
			btnListLabel.Text = "Saved List";
			btnSettingsLabel.Text = "Settings";

            var alerts = ServiceManager.ServiceAlerts;
            if (alerts != null && alerts.Count > 0)
            {
                lblServiceAlerts.Text = string.Join("\n", alerts.Select(a => a.Text));
            }
        }
		
		private void _OnDeviceRotated(int newOrientation)
		{
			_LayoutElements(newOrientation, App.Device.Density);
		}

		/// <summary>
		/// The handler unsubscribes itself, so only the first Android size change triggers a
		/// layout; later ones come through rotation or OnAppearing.
		/// </summary>
		private void _OnSizeChanged(object sender, EventArgs args)
		{
			this.SizeChanged -= _OnSizeChanged;
			_LayoutElements(App.Device.Orientation, App.Device.Density);
		}

        /// <summary>
        /// Shared exit point for every search path, tab switches and footer navigation. Restoring
        /// both button commands turns cancel taps back into new searches, and setting Idle is what
        /// in-flight async searches check for.
        /// </summary>
        private void _ResetSearch()
        {
			App.Log(">>>>> Xamarin.HomePage._ResetSearch Fired");
			waitIndicator.Opacity = 0;
            waitIndicator.IsRunning = false;
            lblLocationSearch.IsVisible = true;
            btnLocationSearchTapped.Command = new Command(() => _RunLocationSearch());
            btnAddressSearchTapped.Command = new Command(() => _RunAddressSearch());
            SearchState = Models.SearchingState.Idle;
        }

        /// <summary>
        /// Keeps only digits, then requires 5 or 9 of them. For example, "98101-1234" gives
        /// "981011234": its first five, "98101", fall within the accepted range, so all nine digits
        /// return with the dash dropped. "9810" fails with the length error, and empty input fails
        /// first with "required".
        /// </summary>
        private static string _NormalizeZip(string inputZip, out string error)
        {
            error = "";

            if (inputZip == null || inputZip.Length == 0)
            {
                error = "Zip code is required";
                return "";
            }

            string numeric = "";
            for (int i = 0; i < inputZip.Length; i++)
            {
                if ("0123456789".Contains(inputZip.Substring(i, 1)))
                {
                    numeric = numeric + inputZip.Substring(i, 1);
                }
            }

            if (numeric.Length != 5 && numeric.Length != 9)
            {
                error = "Zip code must be 5 or 9 digits";
                return "";
            }

            string result = numeric.Substring(0, 5);

            // Five-digit values listed here skip the range test entirely.
            if (result != "00072" && result != "00073" && result != "00074" && result != "00076" && result != "00195")
            {
                // The digit strings are compared as text; since both are five digits, this orders
                // them as numbers. Anything outside 98001–99403 fails unless it equals 83856.
                if (result.CompareTo("98001") < 0 || string.Compare(result, "99403") > 0)
                {
                    if (result != "83856")
                    {
                        error = "Invalid Washington zip code";
                        return "";
                    }
                }
            }

            // A nine-digit zip returns all its digits together, without a separator.
            if (numeric.Length == 9)
            {
                return (result + numeric.Substring(5)).Trim();
            }

            return result;
        }

        /// <summary>
        /// Shows nothing when there are no alerts. The popup call is not awaited, so the command
        /// returns at once.
        /// </summary>
        private void _ShowServiceAlerts()
        {
            var alerts = ServiceManager.ServiceAlerts;
            if (alerts != null && alerts.Count > 0)
            {
                var text = ServiceManager.CombinedAlertText;

                App.Popup.Show("Service Alerts", text);
            }
        }
	}
}
