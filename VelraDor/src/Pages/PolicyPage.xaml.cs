/*
 * Shows a web page with a footer of Back, Done and Forward buttons, and can be presented modally.
 * The constructor wires the handlers before setting the WebView source, so the first Navigated
 * event hides the wait panel. Property-change events keep the arrow buttons in step with the
 * WebView's history. Layout sizes the footer row and icons by orientation, and Android defers
 * layout until the page is measured. Done pops the modal page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor;

namespace VelraDor.Pages
{
	public partial class PolicyPage : ContentPage
	{
		/// <summary>
		/// Becomes true on the first Navigated event, so the wait panel is hidden once and later
		/// navigations skip that step.
		/// </summary>
		private bool _Initialized = false;

		public PolicyPage()
		{
			InitializeComponent();

			_WireEvents();

			_LoadData();
		}

		protected override void OnAppearing ()
		{
			Analytics.TrackPage("Privacy Policy", "PolicyPage");

			base.OnAppearing();

			App.Device.OnOrientationChanged += _OnDeviceRotated;

			App.Device.OnBackButtonPressed += _OnBackButtonPressed;

			// Android reports a Height of -1 before measuring, so layout then waits for the
			// one-shot SizeChanged handler.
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

		//
		// Navigated when the WebView has set-up the source
		// Currently only used to hide 'Wait...' element

		protected void _OnWebNavigated (object sender, WebNavigatedEventArgs e)
		{
			if (_Initialized == false)
			{
				_Initialized = true;

				pnlWait.IsVisible = false;

				// Forces the web panel to re-measure now that the wait panel no longer takes
				// space.
				pnlWebView.ForceLayout ();
			}
		}

		//
		// Called back from PropertyChanged on our Web View
		// This tells us about changes to CanGoForward and CanGoBack

		private void _OnWebViewPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			// Arrow visibility follows the WebView's own history flags. Back stays hidden until a
			// link inside the page has been followed.
			if (e.PropertyName == WebView.CanGoBackProperty.PropertyName)
			{
				pnlGoBack.IsVisible = webView.CanGoBack;
			}
			else if (e.PropertyName == WebView.CanGoForwardProperty.PropertyName)
			{
				pnlGoForward.IsVisible = webView.CanGoForward;
			}
		}

		//
		// Setup local event handlers

		private void _WireEvents()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				SizeChanged += _OnSizeChanged;
			}

			tapWebBackButton.Command = new Command (NavigateBack);

			tapWebForwardButton.Command = new Command (NavigateForward);

			tapDoneButton.Command = new Command (ModalDone);

			// Attached in the constructor before _LoadData sets the Source, so the first
			// navigation's events cannot be missed.
			webView.PropertyChanged += _OnWebViewPropertyChanged;

			webView.Navigated += _OnWebNavigated;
		}

		private void _LayoutElements(int orientation, double fontScale)
		{
			// Only iOS screens with an aspect ratio under 0.5 get 8 extra units of footer height.
			// For example, a ratio of 0.46 in portrait gives FooterHeightPortrait + 8.
			bool needsLayoutTuning = ((Device.RuntimePlatform == Device.iOS) && (App.Device.AspectRatio < 0.5));

			//
			// Footer bown navbar layout changes
			// on rotiation

			if (orientation == Orientations.Portrait)
			{
				// The first row takes all remaining space and the footer row gets a fixed height,
				// so the web content shrinks rather than the buttons.
				row1.Height = new GridLength (1, GridUnitType.Star);
				row2.Height = new GridLength (Styling.FooterHeightPortrait + (needsLayoutTuning ? 8 : 0), GridUnitType.Absolute);
			}
			else
			{
				row1.Height = new GridLength (1, GridUnitType.Star);
				row2.Height = new GridLength (Styling.FooterHeightLandscape + (needsLayoutTuning ? 8 : 0), GridUnitType.Absolute);
			}

			iconWait.Color = Styling.White;

			lblWait.TextColor = Styling.White;

			containerWait.BackgroundColor = Styling.WebWaitBackgroundColor;

			iconWait.Scale = 0.5;

			// Portrait size is the default and is swapped for the landscape size in any other
			// orientation.
			var footerBarIconSize = Styling.FooterBarIconSizePortrait;
			if (orientation != Orientations.Portrait)
				footerBarIconSize = Styling.FooterBarIconSizeLandscape;

			btnGoBackImage.HeightRequest = footerBarIconSize;

			btnGoBackLabel.FontSize = Styling.FooterBarTextSize;

			btnGoBackLabel.TextColor = Styling.White;

			btnGoBackLabel.Margin = Styling.FooterBarTextMargin;

			btnDoneImage.HeightRequest = footerBarIconSize;

			btnDoneLabel.FontSize = Styling.FooterBarTextSize;

			btnDoneLabel.TextColor = Styling.White;

			btnDoneLabel.Margin = Styling.FooterBarTextMargin;

			btnGoForwardImage.HeightRequest = footerBarIconSize;

			btnGoForwardLabel.FontSize = Styling.FooterBarTextSize;

			btnGoForwardLabel.TextColor = Styling.White;

			btnGoForwardLabel.Margin = Styling.FooterBarTextMargin;

			// Captions are set on every pass, along with the styling above, so they are present
			// whatever the orientation.
			btnGoBackLabel.Text = "Back";

			btnDoneLabel.Text = "Done";

			btnGoForwardLabel.Text = "Forward";
		}

		private void _LoadData()
		{
			Title = "Privacy Policy";

			webView.Source = new UrlWebViewSource () { Url = "https://revenue.example/contact-us/your-privacy" };
		}

		//
		// Local event handlers

		private void _OnDeviceRotated (int newOrientation)
		{
			_LayoutElements (newOrientation, App.Device.Density);
		}

		private void _OnSizeChanged (object sender, EventArgs args)
		{
			SizeChanged -= _OnSizeChanged;
			_LayoutElements (App.Device.Orientation, App.Device.Density);
		}

		private void _OnBackButtonPressed ()
		{
		}

		//
		// Handle WebView navigation <--

		public void NavigateBack()
		{
			// The guard makes a tap with no history a no-op.
			if (webView.CanGoBack)
			{
				webView.GoBack ();
			}
		}

		//
		// Handle WebView navigation -->

		public void NavigateForward()
		{
			if (webView.CanGoForward)
			{
				webView.GoForward ();
			}
		}

		public void ModalDone()
		{
			// The animated pop is started but not awaited, so ModalDone returns before the page is
			// gone.
			App.NavStack.PopModalAsync (true);
		}
	}
}
