/*
 * Shows an embedded HTML page in a web view, with a footer of Back, Done and Forward buttons, and
 * is closed as a modal through App.NavStack. The constructor builds the XAML elements, wires taps
 * and web view property changes, then sets the labels and loads the HTML. Footer panel visibility
 * follows the web view's CanGoBack and CanGoForward values. Layout is applied in OnAppearing, on
 * each rotation reported by App.Device and, on Android, once on the first size change. Device
 * events added in OnAppearing are removed in OnDisappearing, so each appearance holds one
 * subscription.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Data;
using VelraDor.Interfaces;

namespace VelraDor.Pages
{
	public partial class AboutPage : ContentPage
	{
		// Constructors
		// ===========================================================================================================
		public AboutPage()
		{
			// Must run first: it creates webView, row1, row2 and the button elements that the
			// following calls use.
			InitializeComponent();
			// Wiring runs before _LoadData sets the source, so the web view's navigation flag
			// changes that follow are not missed.
			_WireElements();
			_LoadData();
		}

		// Public Methods
		// ===========================================================================================================
		public void NavigateBack()
		{
			// The guard makes a tap do nothing when there is no history to go back to.
			if (webView.CanGoBack)
				webView.GoBack();
		}

		// ---------------------------------------------------------------------------------------------------------------

		public void NavigateForward()
		{
			// The same guard applies forward: with nothing to go forward to, the tap does nothing.
			if (webView.CanGoForward)
				webView.GoForward();
		}

		// ---------------------------------------------------------------------------------------------------------------

		public void ModalDone()
		{
			// Close this page as a modal
			App.NavStack.PopModalAsync(true);
		}

		#region Overrides
		// -----------------------------------------------------------------------------------------------------------------------------------
		protected override void OnAppearing()
		{
			Analytics.TrackPage("About", "AboutPage");
			base.OnAppearing();

			// Wire Events
			App.Device.OnOrientationChanged += _OnDeviceRotated;
			// This pairs with the removals in OnDisappearing, so if one side is dropped, each new
			// appearance adds another handler.
			App.Device.OnBackButtonPressed += _OnBackButtonPressed;

			// Set Element Layout
			if (Device.RuntimePlatform == Device.iOS
				|| (Device.RuntimePlatform == Device.Android && Height != -1))
				_LayoutElements(App.Device.Orientation, App.Device.Density);
		}

		// -----------------------------------------------------------------------------------------------------------------------------------
		protected override void OnDisappearing()
		{
			// Handlers are removed every time the page disappears, so rotations while it is hidden
			// do not re-layout it.
			base.OnDisappearing();

			// Unwire Events
			App.Device.OnOrientationChanged -= _OnDeviceRotated;
			App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
		}
		#endregion

		// Event Handlers
		// ===========================================================================================================
		private void _OnBackButtonPressed()
		{ }

		// -----------------------------------------------------------------------------------------------------------------------------------
		private void _OnWebViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Each property change arrives on its own, and only the two navigation flags are acted
			// on. For example, after a link is followed, CanGoBack becomes true and the Back panel
			// shows.
			if (e.PropertyName == WebView.CanGoBackProperty.PropertyName)
				pnlGoBack.IsVisible = webView.CanGoBack;

			if (e.PropertyName == WebView.CanGoForwardProperty.PropertyName)
				pnlGoForward.IsVisible = webView.CanGoForward;
		}

		// Private Methods
		// ===========================================================================================================
		private void _LayoutElements(int orientation, double fontScale)
		{
			var isNotchedDevice = (Device.RuntimePlatform == Device.iOS && App.Device.AspectRatio < 0.5);	// notched phone x/xr/11/12/13/14/15/16

			// Adjust heights depending on layout
			if (orientation == Orientations.Portrait)
			{
				row1.Height = new GridLength(1, GridUnitType.Star);
				// Row one takes all the remaining height as a star row, so only the footer row
				// changes by orientation. A notched iOS device gets the footer height plus 8.
				row2.Height = new GridLength(Styling.FooterHeightPortrait + (isNotchedDevice ? 8 : 0)); // add footer height to account for home indicator on notched phones
			}
			else
			{
				row1.Height = new GridLength(1, GridUnitType.Star);
				row2.Height = new GridLength(Styling.FooterHeightLandscape + (isNotchedDevice ? 8 : 0));
			}

			// One icon size is shared by all three buttons, while the text size, colour and margin
			// do not depend on orientation.
			var imageSize = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;	// portrait vs landscape

			// Back Button
			btnGoBackImage.HeightRequest = imageSize;		// icon
			btnGoBackLabel.FontSize = Styling.FooterBarTextSize;
			btnGoBackLabel.TextColor = Styling.White;
			btnGoBackLabel.Margin = Styling.FooterBarTextMargin;

			// Done Button
			btnDoneImage.HeightRequest = imageSize;			// icon
			btnDoneLabel.FontSize = Styling.FooterBarTextSize;
			btnDoneLabel.TextColor = Styling.White;
			btnDoneLabel.Margin = Styling.FooterBarTextMargin;

			// Forward Button
			btnGoForwardImage.HeightRequest = imageSize;	// icon
			btnGoForwardLabel.FontSize = Styling.FooterBarTextSize;
			btnGoForwardLabel.TextColor = Styling.White;
			btnGoForwardLabel.Margin = Styling.FooterBarTextMargin;
		}

		// ------------------------------------------------------------------------------------------------------------------------
		private void _WireElements()
		{
			// On Android, Height is -1 until the first layout, so OnAppearing skips layout and
			// this handler does it instead.
			if (Device.RuntimePlatform == Device.Android)
				SizeChanged += _OnSizeChanged;

			// The taps call the public methods, so they get the same CanGoBack and CanGoForward
			// guards.
			tapWebBackButton.Command = new Command(NavigateBack);
			tapWebForwardButton.Command = new Command(NavigateForward);
			tapDoneButton.Command = new Command(ModalDone);

			webView.PropertyChanged += _OnWebViewPropertyChanged;
		}

		// ------------------------------------------------------------------------------------------------------------------------
		private void _LoadData()
		{
			// New Page
			// ===========================================================================================================
			Title = "About";
			btnGoBackLabel.Text = "Back";
			btnDoneLabel.Text = "Done";
			btnGoForwardLabel.Text = "Forward";

			// Load Html contents and set webView
			// ===========================================================================================================
			var assembly = typeof(AboutPage).GetTypeInfo().Assembly;
			// The name must match the embedded resource. If none matches, the stream is null, the
			// StreamReader constructor throws and the page cannot be built.
			using (var infoStream = assembly.GetManifestResourceStream("VelraDor.Resources.info.html"))
				using (var streamReader = new StreamReader(infoStream))
					webView.Source = new HtmlWebViewSource() { Html = streamReader.ReadToEnd() };
		}

		// Event Handlers
		// =============================================================================================================
		private void _OnDeviceRotated(int newOrientation)
		{
			// Horizontal/Vertical Alignment
			// ---------------------------------------------------------------------------------------------------------
			_LayoutElements(newOrientation, App.Device.Density);
		}

		// -----------------------------------------------------------------------------------------------------------------------------------
		private void _OnSizeChanged(object sender, System.EventArgs args)
		{
			// The handler removes itself first, so this layout runs on the first size change only,
			// and later changes come through the rotation event.
			SizeChanged -= _OnSizeChanged;

			// Orientation comes from App.Device, not from the new width and height.
			_LayoutElements(App.Device.Orientation, App.Device.Density);
		}
	}
}
