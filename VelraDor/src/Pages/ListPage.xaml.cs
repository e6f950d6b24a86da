/*
 * Shows saved locations as a grouped folder list above a footer bar of action buttons. The
 * constructor builds the folder tab once, creating a FoldersViewModel that becomes both the
 * BindingContext and the list's item source, then fills in the fixed texts. OnAppearing subscribes
 * to the device's rotation and back-button events and runs the layout; OnDisappearing removes
 * those handlers. On Android, the first layout can wait for the page's first SizeChanged. Tapping
 * a row either toggles its selection or opens a details page for that location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor.Models;
using VelraDor.ViewModels;
using VelraDor.Views;

namespace VelraDor.Pages
{
	public partial class ListPage : ContentPage, INotifyPropertyChanged
	{

		#region "Fields and Properties"
		/// <summary>
		/// Guards the one-time construction of the folders view model; once it is true,
		/// _FoldersTabSelected reuses FoldersData instead of building a new one.
		/// </summary>
		protected bool FolderDataLoaded { get; set; } = false;
		protected ListViewModel ListData { get; set; }
		protected FoldersViewModel FoldersData { get; set; }
		#endregion
		/// <summary>
		/// Starts at 1 so that the first _FoldersTabSelected call, made from the constructor, gets
		/// past its guard and builds the folder data.
		/// </summary>
		protected int SelectedTab { get; set; } = 1;		// 1 = "List", 2 = "Folders"

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Calls the base notification first, then raises this class's own PropertyChanged event,
		/// so listeners on either one hear about the change.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region "Constructors"
		public ListPage()
		{
			// InitializeComponent must run first, because the named XAML controls used by
			// _WireEvents and _LoadData are null until it has run.
			InitializeComponent();
			_WireEvents();
			_LoadData();
		}
		#endregion


		#region "Page Life Cycle Event Handlers"
		protected override void OnAppearing()
		{
			Data.Analytics.TrackPage("Saved Locations", "ListPage");	// used to track Page analytics
			base.OnAppearing();

			((App)Application.Current).EditingLocation = null;
			// These handlers are removed in OnDisappearing, so they do not pile up when the page
			// appears more than once.
			App.Device.OnOrientationChanged += _OnDeviceRotated;
			App.Device.OnBackButtonPressed += _OnBackButtonPressed;


			//If on iOS, or on Android once Height is no longer -1
			if (Device.RuntimePlatform == Device.iOS || (Device.RuntimePlatform == Device.Android && this.Height != -1))
			{
				// On Android a Height of -1 means the page has not been measured yet; in that case
				// the one-shot SizeChanged handler does the layout instead.
				_LayoutElements(App.Device.Orientation, App.Device.Density);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			App.Device.OnOrientationChanged -= _OnDeviceRotated;
			App.Device.OnBackButtonPressed -= _OnBackButtonPressed;
		}
		#endregion

		#region "UI Interaction and Layout"
		private void _LayoutElements(int orientation, double fontScale)
		{
			if (orientation == Orientations.Portrait)
				this.row2.Height = new GridLength(Styling.FooterHeightPortrait, GridUnitType.Absolute);
			else
				this.row2.Height = new GridLength(Styling.FooterHeightLandscape, GridUnitType.Absolute);

			foldersView.SetValue(BackgroundColorProperty, Styling.WindowBackground);
			foldersView.RowHeight = _CalculateRowHeight();
			foldersView.SeparatorColor = Styling.TabGrey;
			foldersView.SeparatorVisibility = SeparatorVisibility.Default;

			//Get Smallest possible width given current orientation
			var smallestWidth = (orientation == Orientations.Portrait)
				? App.Device.ScreenHeightDIP
				: App.Device.ScreenWidthDIP;

			//Empty Notice
			lblEmptyFoldersNotice.FontSize = Styling.SmallFont;
			// The top margin is 5% of smallestWidth; for example, a value of 640 DIP gives a
			// margin of 32.
			lblEmptyFoldersNotice.Margin = new Thickness(0, smallestWidth * .05, 0, 0);
			lblEmptyFoldersNotice.TextColor = Styling.DarkText;

			//Properly Size Icons
			var footerIconSize = (orientation == Orientations.Portrait)
				? Styling.FooterBarIconSizePortrait
				: Styling.FooterBarIconSizeLandscape;

			btnExportCSVImage.HeightRequest = footerIconSize;

			btnExportCSVLabel.Margin = Styling.FooterBarTextMargin;
			btnExportCSVLabel.FontSize = Styling.FooterBarTextSize;
			btnExportCSVLabel.TextColor = Styling.White;

			btnShareImage.HeightRequest = footerIconSize;

			btnShareLabel.Margin = Styling.FooterBarTextMargin;
			btnShareLabel.FontSize = Styling.FooterBarTextSize;
			btnShareLabel.TextColor = Styling.White;

			btnDeleteImage.HeightRequest = footerIconSize;

			btnDeleteLabel.Margin = Styling.FooterBarTextMargin;
			btnDeleteLabel.FontSize = Styling.FooterBarTextSize;
			btnDeleteLabel.TextColor = Styling.White;

			btnSelectAllImage.HeightRequest = footerIconSize;

			btnSelectAllLabel.Margin = Styling.FooterBarTextMargin;
			btnSelectAllLabel.FontSize = Styling.FooterBarTextSize;
			btnSelectAllLabel.TextColor = Styling.White;

			btnClearAllImage.HeightRequest = footerIconSize;

			btnClearAllLabel.Margin = Styling.FooterBarTextMargin;
			btnClearAllLabel.FontSize = Styling.FooterBarTextSize;
			btnClearAllLabel.TextColor = Styling.White;

			//Set Footer Bar Size
			this.row2.Height = new GridLength((orientation == Orientations.Portrait ? Styling.FooterHeightPortrait : Styling.FooterHeightLandscape) + (Styling.IsIPhoneX ? 8 : 0), GridUnitType.Absolute);

			//iPhone X Layout
			if (Styling.IsIPhoneX)
			{
				// Both orientations pad the list by each safe inset plus 5 (a left inset of 44
				// gives a left margin of 49); only HorizontalOptions differs between them.
				if (orientation == Orientations.Portrait)
				{
					this.foldersView.HorizontalOptions = LayoutOptions.FillAndExpand;
					this.foldersView.Margin = new Thickness(App.Device.SafeInsets.Left + 5, this.foldersView.Margin.Top, App.Device.SafeInsets.Right + 5, this.foldersView.Margin.Bottom);
				}

				else
				{
					this.foldersView.HorizontalOptions = LayoutOptions.Fill;
					this.foldersView.Margin = new Thickness(App.Device.SafeInsets.Left + 5, this.foldersView.Margin.Top, App.Device.SafeInsets.Right + 5, this.foldersView.Margin.Bottom);
				}
			}

			else
			{
				this.foldersView.HorizontalOptions = LayoutOptions.FillAndExpand;
				// On other devices only the horizontal margins are cleared to zero; the top and
				// bottom margins are kept.
				this.foldersView.Margin = new Thickness(0, this.foldersView.Margin.Top, 0, this.foldersView.Margin.Bottom);
			}
		}

		private void _WireEvents()
		{
			// Only Android listens for the first size change, which covers the case where
			// OnAppearing ran before the page had a height.
			if (Device.RuntimePlatform == "Android")
			{
				SizeChanged += _OnSizeChanged;
			}

			// Selects the folders tab during construction, which builds and binds the folder view
			// model.
			_FoldersTabSelected();
		}

		private void _LoadData()
		{
			Title = "Saved Locations";
			NavigationPage.SetBackButtonTitle(this, "List");
			lblEmptyFoldersNotice.Text = "No Saved Locations";

			btnCancel.Text = "Cancel";

			btnExportCSVLabel.Text = "Export CSV";
			btnShareLabel.Text = "Share";
			btnDeleteLabel.Text = "Delete";
			btnSelectAllLabel.Text = "Select";

			// The wait container is hidden with zero opacity rather than removed from the layout.
			foldersWaitContainer.Opacity = 0;
		}

		private void _ListTabSelected()
		{
			// Returns early when the list tab is already active; otherwise binds ListData.
			if (SelectedTab == 1)
				return;

			SelectedTab = 1;
			BindingContext = ListData;
		}

		private void _FoldersTabSelected()
		{
			if (SelectedTab == 2)
				return;

			//Set up data for folders
			if (FolderDataLoaded == false)
			{
				// The view model is handed the grid, the list, the toolbar items and the wait
				// controls, so it can change those controls itself.
				var folderData = new FoldersViewModel(TabContentGrid,
													  foldersView,
													  ToolbarItems,
													  foldersWaitContainer,
													  foldersWaitLabel,
													  foldersWaitSublabel);

				//Link data context
				BindingContext = folderData;

				//Link ItemTemplates
				foldersView.ItemTemplate = new DataTemplate(typeof(ListItemCell));
				foldersView.GroupHeaderTemplate = new DataTemplate(typeof(FoldersHeaderCell));

				//Setup Data
				foldersView.ItemsSource = folderData.ExpandedLocations;

				//Set up click events
				foldersView.ItemTapped += _OnFolderItemTapped;

				FolderDataLoaded = true;
				FoldersData = folderData;
			}

			SelectedTab = 2;
			// On the first call this is the same object that was just built; on later switches
			// back from the list tab it restores the folder binding.
			BindingContext = FoldersData;
		}

		#endregion

		#region "Event Handlers"
		private void _OnTapped(object sender, ItemTappedEventArgs args)
		{
			if (args.Item == null)
				return;

			// In selection mode a tap flips IsSelected, and clearing SelectedItem stops the row
			// from staying highlighted.
			if (((ListViewModel)BindingContext).IsSelectionMode)
			{
				var currentLocation = (SelectedListItem<Location>)args.Item;
				currentLocation.IsSelected = !currentLocation.IsSelected;
				((ListView)sender).SelectedItem = null;
			}
			else
			{
				// Only items whose runtime type name matches SelectedListItem<Location> lead to
				// navigation; any other item type is ignored.
				if (args.Item.GetType().ToString() == typeof(SelectedListItem<Location>).ToString())
				{
					((App)Application.Current).CurrentLocation = ((SelectedListItem<Location>)args.Item).Item;
					((App)Application.Current).EditingLocation = ((SelectedListItem<Location>)args.Item).Item.Clone();

					// CurrentLocation keeps the original and EditingLocation holds a clone, so the
					// details page edits a copy; OnAppearing resets EditingLocation to null when
					// this page shows again.
					App.NavStack.PushAsync(new DetailsPage());
				}
			}
		}

		private void _OnFolderItemTapped(object sender, ItemTappedEventArgs args)
		{
			if (args.Item == null)
				return;

			var data = (FoldersViewModel)BindingContext;

			if (data.IsSelectionMode)
			{
				var currentLocation = (SelectedListItem<Location>)args.Item;
				// The selection toggle goes through the view model's ToggleItemSelection with the
				// inverted state, instead of setting IsSelected on the item directly.
				data.ToggleItemSelection(currentLocation, !currentLocation.IsSelected);
				((ListView)sender).SelectedItem = null;
			}
			else
			{
				if (args.Item.GetType().ToString() == typeof(SelectedListItem<Location>).ToString())
				{
					((App)Application.Current).CurrentLocation = ((SelectedListItem<Location>)args.Item).Item;
					((App)Application.Current).EditingLocation = ((SelectedListItem<Location>)args.Item).Item.Clone();

					App.NavStack.PushAsync(new DetailsPage());
				}
			}
		}

		/// <summary>
		/// Re-runs the full layout for the new orientation.
		/// </summary>
		private void _OnDeviceRotated(int newOrientation)
		{
			_LayoutElements(newOrientation, App.Device.Density);
		}

		/// <summary>
		/// Unsubscribes itself, so the layout runs only on the first size change.
		/// </summary>
		private void _OnSizeChanged(object sender, EventArgs args)
		{
			//Remove event listener 
			SizeChanged -= _OnSizeChanged;

			//Layout the elements
			_LayoutElements(App.Device.Orientation, App.Device.Density);
		}

		/// <summary>
		/// Sums the measured heights of "I" at the small, medium and tiny font sizes, truncating
		/// each to an int, and adds 3 on Android or 6 elsewhere. For example, 17.6 + 21.3 + 13.9 on
		/// Android gives 17 + 21 + 13 + 3 = 51.
		/// </summary>
		private int _CalculateRowHeight()
		{
			//Calculate some heights
			var smallFontHeight = App.Device.CalculateHeight("I", Styling.SmallFont);
			var mediumFontHeight = App.Device.CalculateHeight("I", Styling.MediumFont);
			var tinyFontHeight = App.Device.CalculateHeight("I", Styling.TinyFont);

			//Sum them
			return (int)smallFontHeight + (int)mediumFontHeight + (int)tinyFontHeight + ((Device.RuntimePlatform == Device.Android) ? 3 : 6);
		}

		/// <summary>
		/// Subscribed while the page is visible; the body does no work when the device's back
		/// button is pressed.
		/// </summary>
		private void _OnBackButtonPressed()
		{
			//Do Nothing
		}
		#endregion
	}
}
