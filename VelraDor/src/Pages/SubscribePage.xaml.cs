/*
 * Shows a web page in a modal page with a wait panel and a footer of Back, Done and Forward
 * buttons. The constructor builds the XAML elements, wires the taps and web view events, then sets
 * the title and the web source. The first Navigated event hides the wait panel. After that,
 * changes to CanGoBack and CanGoForward show or hide the matching footer panels. Footer layout is
 * redone on each rotation reported while the page is visible, and on Android also when the page
 * first gets a size.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelraDor.Data;
using VelraDor.Interfaces;

namespace VelraDor.Pages
{
	// ==============================================================
    public partial class SubscribePage : ContentPage
    {
        /// <summary>
        /// Set by the first Navigated event so the wait panel is hidden only once. It is never
        /// reset, so later navigations inside the web view leave the panel alone.
        /// </summary>
        bool _Initialized;

	    // ==============================================================
	    // Constructor
	    // ==============================================================
	    public SubscribePage()
		{
            // InitializeComponent must run first, because it creates the named XAML elements that
            // _WireEvents and _LoadData use.
            InitializeComponent();
            _WireEvents();
            _LoadData();
        }

        // --------------------------------------------------------------
        public void NavigateBack()
        {
            // With no history a tap does nothing, and _OnWebViewPropertyChanged also hides the
            // Back panel in that state.
            if (this.webView.CanGoBack)
            {
                this.webView.GoBack();
            }
        }

        // --------------------------------------------------------------
        public void NavigateForward()
        {
            if (this.webView.CanGoForward)
            {
                this.webView.GoForward();
            }

        }

        // --------------------------------------------------------------
        public void ModalDone()
        {
            // Pops the top modal off App.NavStack with animation. The task is not awaited, so the
            // method returns before the pop finishes.
            App.NavStack.PopModalAsync(true);
        }

        // --------------------------------------------------------------
        protected void _OnWebNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Only the first completed navigation hides the wait panel and lays out pnlWebView
            // again.
            if (this._Initialized == false)
            {
                this._Initialized = true;
                this.pnlWait.IsVisible = false;
                this.pnlWebView.ForceLayout();
            }
        }

        // --------------------------------------------------------------
        protected override void OnAppearing()
        {
            Analytics.TrackPage("Subscribe for News", "SubscribePage");

            base.OnAppearing();

            // We get the orientation change notice here instead of
            // OnSizeAllocated because we have to make sure the page is visible
            App.Device.OnOrientationChanged += _OnDeviceRotated;
            App.Device.OnBackButtonPressed  += _OnBackButtonPressed;

            // On iOS layout runs at once. On Android Height stays -1 until the first layout pass,
            // so in that case _OnSizeChanged does the first layout instead.
            if (Device.RuntimePlatform == Device.iOS || 
                (Device.RuntimePlatform == Device.Android && this.Height != -1))
            {
               this._LayoutElements(App.Device.Orientation, App.Device.Density);
            }
        }

        // --------------------------------------------------------------
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the handlers added in OnAppearing so App.Device events stop reaching this
            // page while it is hidden.
            App.Device.OnOrientationChanged -= _OnDeviceRotated;
            App.Device.OnBackButtonPressed  -= _OnBackButtonPressed;
        }

        // --------------------------------------------------------------
        private void _OnWebViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name tells which navigation flag changed. Any other web view property
            // change is ignored.
            if (e.PropertyName == WebView.CanGoBackProperty.PropertyName)
            {
                this.pnlGoBack.IsVisible = this.webView.CanGoBack;
            }
            else if (e.PropertyName == WebView.CanGoForwardProperty.PropertyName)
            {
                this.pnlGoForward.IsVisible = this.webView.CanGoForward;
            }
        }

        // --------------------------------------------------------------
        private void _WireEvents()
        {
            // Only Android hooks SizeChanged, which pairs with the Height check in OnAppearing.
            if (Device.RuntimePlatform == "Android")
            {
                this.SizeChanged += this._OnSizeChanged;
            }

            this.tapWebBackButton.Command   = new Command(this.NavigateBack);
            this.tapWebForwardButton.Command = new Command(this.NavigateForward);
            this.tapDoneButton.Command 	    = new Command(this.ModalDone);

            this.webView.PropertyChanged 	+= _OnWebViewPropertyChanged;
            this.webView.Navigated       	+= this._OnWebNavigated;
        }

        // --------------------------------------------------------------
		private void _LayoutElements(int orientation, double fontScale)
		{
            // An iOS device with AspectRatio below 0.5 gets 8 extra units of footer height. For
            // example, a ratio of 0.46 adds 8, while 0.56 adds nothing.
            bool isIphoneX = (Device.RuntimePlatform == Device.iOS && App.Device.AspectRatio < 0.5);

            // Portrait picks the portrait footer height and icon size. Any other value
            // is handled as landscape.
            if (orientation == Orientations.Portrait)
			{
                // Row1 takes all remaining height and row2 is the fixed footer, so only the footer
                // height depends on orientation.
                this.row1.Height = new GridLength(1, GridUnitType.Star);
                this.row2.Height = new GridLength(Styling.FooterHeightPortrait + (isIphoneX ? 8 : 0), GridUnitType.Absolute);
			}
			else
			{
				this.row1.Height = new GridLength(1, GridUnitType.Star);
                this.row2.Height = new GridLength(Styling.FooterHeightLandscape + (isIphoneX ? 8 : 0), GridUnitType.Absolute);
			}

			// Wait panel
            this.iconWait.Color = Styling.White;
            this.lblWait.TextColor = Styling.White;
            this.containerWait.BackgroundColor = Styling.WebWaitBackgroundColor;
            
            this.iconWait.Scale = 0.5;

            // Footer
            this.btnGoBackImage.HeightRequest = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;
            this.btnGoBackLabel.FontSize = Styling.FooterBarTextSize;
            this.btnGoBackLabel.TextColor = Styling.White;
            this.btnGoBackLabel.Margin = Styling.FooterBarTextMargin;

            // Done and Forward repeat the Back button's settings: icon height by orientation, then
            // a shared text size, white text and margin.
            this.btnDoneImage.HeightRequest = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;
            this.btnDoneLabel.FontSize = Styling.FooterBarTextSize;
            this.btnDoneLabel.TextColor = Styling.White;
            this.btnDoneLabel.Margin = Styling.FooterBarTextMargin;

            this.btnGoForwardImage.HeightRequest = orientation == Orientations.Portrait ? Styling.FooterBarIconSizePortrait : Styling.FooterBarIconSizeLandscape;
            this.btnGoForwardLabel.FontSize = Styling.FooterBarTextSize;
            this.btnGoForwardLabel.TextColor = Styling.White;
            this.btnGoForwardLabel.Margin = Styling.FooterBarTextMargin;

		    // Labels are set here, so their text is applied again on every layout call, including
		    // each rotation.
		    this.btnGoBackLabel.Text = "Back";
            this.btnDoneLabel.Text = "Done";
            this.btnGoForwardLabel.Text = "Forward";
        }

	    // --------------------------------------------------------------
	    private void _LoadData()
		{
            // Assigning a string to Source makes a URL source and starts loading, which later
            // raises Navigated.
            this.Title = "Subscribe for News";

            this.webView.Source = "https://revenue.example/subscribe";
		}
			    
	    // ============================================================== 
	    // Event Handlers
	    // ============================================================== 
	    private void _OnDeviceRotated(Int32 newOrientation)
        {
            // Density is read fresh from App.Device and passed as fontScale, which the layout does
            // not use.
            this._LayoutElements(newOrientation, App.Device.Density);
        }

        // --------------------------------------------------------------
        private void _OnSizeChanged(System.Object sender, System.EventArgs args)
        {
            // Unsubscribes first, so only the first size change runs the layout. Later rotations
            // go through _OnDeviceRotated.
            this.SizeChanged -= this._OnSizeChanged;

            this._LayoutElements(App.Device.Orientation, App.Device.Density);
        }

		// --------------------------------------------------------------
		private void _OnBackButtonPressed()
		{
			
		}
	}
}
