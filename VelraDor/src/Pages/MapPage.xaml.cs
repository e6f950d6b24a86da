/*
 * Shows a map centred on the app's current location with a single pin, and lets the user switch
 * between street and satellite styles. The constructor wires the handlers and writes the title and
 * coordinates text. Each time the page appears, it subscribes to rotation and back-button events,
 * runs any pending service action and alerts, and lays out the map. When the page disappears, it
 * removes those subscriptions. The _MapType string is the state shared by the toggle and every
 * layout pass, so the chosen style survives a relayout.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor;
using Xamarin.Forms.Maps;

namespace VelraDor.Pages
{
	public partial class MapPage : ContentPage
	{
		/// <summary>
		/// Holds either "streetview" or "satelliteview". The toggle flips it, and _LayoutElements
		/// rebuilds the map style and button image from it.
		/// </summary>
		private string _MapType = "streetview";

		public MapPage()
		{
            //
            // Registers that the Map has been used in Android apps.
            //
            if (Device.RuntimePlatform == Device.Android)
            {
                Analytics.TrackEvent("Map", "App", "Google Map Init", ServiceManager.ServiceID);
            }
            InitializeComponent();
			// Wiring runs after InitializeComponent because it assigns a command to tapMapType,
			// which is created from the XAML.
			_WireEvents();
            _LoadData();
		}

		private void _OnBackButtonPressed ()
		{
		}

		protected override void OnAppearing ()
		{
			Analytics.TrackPage("Map", "MapPage");

			base.OnAppearing();

			// Added here and removed in OnDisappearing, so handlers run only while the page is
			// shown and each appearance adds one handler, not another copy.
			App.Device.OnOrientationChanged += _OnDeviceRotated;

			App.Device.OnBackButtonPressed += _OnBackButtonPressed;

			// Runs before layout, so the cover and any alert are decided on every appearance, not
			// only the first.
			_PerformService();

			// On Android, Height is -1 until the page is measured, so layout is left to the
			// one-shot SizeChanged handler from _WireEvents; iOS lays out at once.
			if ( Device.RuntimePlatform == Device.iOS || 
                ( Device.RuntimePlatform == Device.Android && (Height != -1) ) )
				_LayoutElements (App.Device.Orientation, App.Device.Density);
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing();

			App.Device.OnOrientationChanged -= _OnDeviceRotated;

			App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
		}

		private void _WireEvents()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				SizeChanged += _OnSizeChanged;
			}

			tapMapType.Command = new Command (_ToggleMapType);
		}

		private void _LoadData()
		{
			Title = "Map";

			// Written once at construction, so a location change is not shown until a new page is
			// built.
			UIMapLabel.Text = ((App) Application.Current).CurrentLocation.Coordinates;
		}

		private void _LayoutElements(int orientation, double fontScale)
		{
			BackgroundColor = Styling.WindowBackground;

			// Every layout pass keeps the map style that is showing, so a rotation keeps a
			// satellite choice; the map-type button shows the other style.
			ImageMapType.Source = _MapType == "streetview" ? "satelliteview" : "streetview"; 

			UIMap.MapType = _MapType == "streetview" ? MapType.Street : MapType.Satellite;

			UIMap.HasZoomEnabled = true;

			UIMap.HasScrollEnabled = true;

            // The pin and the map centre both use the found latitude and longitude, so the pin
            // always sits at the middle of the view.
            var pos = new Position (((App) Application.Current).CurrentLocation.FoundLatitude, ((App) Application.Current).CurrentLocation.FoundLongitude);

            var pin = new Pin { 
				Type = PinType.SearchResult, 
				Position = pos, 
				Label = ((App) Application.Current).CurrentLocation.FoundLocation 
			};

			// Each layout pass replaces the pin, so a rotation or reappearance leaves one pin.
			UIMap.Pins.Clear ();
			UIMap.Pins.Add (pin);

            // Frames a circle of 300 metres radius around the pin, which is reapplied on each
            // layout pass and resets any zoom the user made.
            UIMap.MoveToRegion (MapSpan.FromCenterAndRadius (pos, Distance.FromMeters (300)));
        }

        private void _OnDeviceRotated (int newOrientation)
		{
			_LayoutElements (newOrientation, App.Device.Density);
		}

		private void _OnSizeChanged (object sender, EventArgs args)
		{
			// Unsubscribes first so only the first size change triggers layout; later rotations go
			// through _OnDeviceRotated instead.
			SizeChanged -= _OnSizeChanged;
			_LayoutElements (App.Device.Orientation, App.Device.Density);
		}

		private void _PerformService ()
		{
			// A stored service action (EnableMap / DisableMap) is run before the cover is decided.
			if (ServiceManager.CurrentServiceAction != null)
				ServiceManager.RunCommand (ServiceManager.CurrentServiceAction.Value.Command);

			// A disabled map is covered by a grey panel and its type button is hidden. The service
			// label replaces the cover text only when it is non-null and non-empty.
			if (ServiceManager.MapEnabled == false)
			{
				if (ServiceManager.MapDisabledLabel != null && ServiceManager.MapDisabledLabel.Length > 0)
				{
					lblMapCover.FontSize = Styling.SmallFont;

					lblMapCover.TextColor = Styling.DarkText;

					lblMapCover.Text = ServiceManager.MapDisabledLabel;
				}

				pnlMapCover.BackgroundColor = Styling.HeaderGrey;

				pnlMapCover.IsVisible = true;

				pnlMapCover.IsEnabled = true;

				pnlMapType.IsVisible = false;

				pnlMapType.IsEnabled = false;
			}

			//
			// Check if there was a service level 'inline' alert.

			if ((ServiceManager.CurrentServiceAction != null) 
				&& (ServiceManager.CurrentServiceAction.Value.ServiceAlert != null) 
				&& (ServiceManager.CurrentServiceAction.Value.ServiceAlert.Value.Page == "Map"))
			{
				App.Popup.Show (ServiceManager.CurrentServiceAction.Value.ServiceAlert.Value.Title, 
					ServiceManager.CurrentServiceAction.Value.ServiceAlert.Value.Text, 
					null, null, "Ok");

				// Clearing the action shows its alert once, and also stops RunCommand from running
				// it again on the next appearance.
				ServiceManager.CurrentServiceAction = null;
			}

			//
			// Check if there was a service level alert set for a new page.

			if ((ServiceManager.CurrentServiceAlert != null) 
				&& (ServiceManager.CurrentServiceAlert.Value.Page == "Map"))
			{
				App.Popup.Show (ServiceManager.CurrentServiceAlert.Value.Title, 
					ServiceManager.CurrentServiceAlert.Value.Text, 
					null, null, "Ok");

				// Cleared after showing, so a standalone alert for this page pops up only once.
				ServiceManager.CurrentServiceAlert = null;
			}
		}

		/// <summary>
		/// The map style, the stored name and the button image change together. The image always
		/// shows the style a tap would switch to, e.g. street map showing means a satellite image.
		/// </summary>
		private void _ToggleMapType()
		{
			if (_MapType == "streetview")
			{
				_MapType = "satelliteview";

				UIMap.MapType = MapType.Satellite;

				ImageMapType.Source = "streetview"; 
			}
			else
			{
				_MapType = "streetview";

				UIMap.MapType = MapType.Street;

				ImageMapType.Source = "satelliteview"; 
			}
		}
	}
}
