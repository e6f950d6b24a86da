/*
 * Builds an edit-mode header row for one folder group in a list: a checkbox, a folder icon, a bold
 * title and a state icon, all bound to the LocationGroup in the cell's BindingContext. Changing
 * the checkbox, either directly or by tapping the folder icon, calls
 * FoldersViewModel.ToggleGroupSelection. Tapping the row calls ToggleGroup with the inverse of the
 * group's Expanded flag. Both handlers find the view model through Parent.BindingContext, so they
 * do nothing until the cell is attached to a parent that has a binding context.
 */
using VelraDor.ViewModels;
using VelraDor.Data;
using VelraDor.Controls;
using Xamarin.Forms;

namespace VelraDor.Views
{
	public class FoldersHeaderCellEdit : ViewCell
	{
        /// <summary>
        /// Sends the new checkbox state to the view model. It returns early while the cell has no
        /// parent or the parent has no context. The casts require the parent context to be a
        /// FoldersViewModel and the cell context to be a LocationGroup; any other type throws
        /// InvalidCastException.
        /// </summary>
        public void CheckboxChanged(object sender, bool isChecked) {
            if ( ( Parent == null ) || ( Parent.BindingContext == null ) ) return;
            FoldersViewModel viewModel = (FoldersViewModel)Parent.BindingContext;
            LocationGroup group = (LocationGroup)this.BindingContext;
            if ( group != null ) viewModel.ToggleGroupSelection( group, isChecked );
        }

        public FoldersHeaderCellEdit ()
		{
			Label labelTitle = _GetTitleLabel();            
			Image folderImage = _GetFolderImage();
			Image stateImage = _GetStateImage();
            Checkbox checkbox = new Checkbox {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The binding is OneWay, so the checkbox only shows IsSelected; a user's change
            // reaches the model only through the CheckedChanged handler.
            checkbox.SetBinding( Checkbox.IsCheckedProperty, "IsSelected", BindingMode.OneWay );
            checkbox.CheckedChanged += CheckboxChanged;
            checkbox.ScaleX = 1.5;
            checkbox.ScaleY = 1.5;

            // The four columns are checkbox, folder icon, title and state icon; the star column
            // gives the title all leftover width, where it truncates at the tail.
            Grid grid = new Grid {
                Padding = new Thickness( 8, 0, 8, 0 ),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
				},
                ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};
            grid.SetBinding( Grid.BackgroundColorProperty, "CellBackgroundColor" );

			// Flipping IsChecked here goes through the same CheckedChanged path as a direct tap,
			// so the icon and the checkbox share one selection route.
			TapGestureRecognizer iconTapped = new TapGestureRecognizer();
			iconTapped.CommandParameter = this;
			iconTapped.Tapped += ( sender, e ) =>
			{
                checkbox.IsChecked = !checkbox.IsChecked;
			};
			folderImage.GestureRecognizers.Add( iconTapped );

            grid.Children.Add( checkbox, 0, 0 );
			grid.Children.Add( folderImage, 1, 0 );
			grid.Children.Add( labelTitle, 2, 0 );
			grid.Children.Add( stateImage, 3, 0 );

			// On iOS only, this leaves a 2-unit gap under each header row.
			if ( Device.RuntimePlatform == "iOS" )
				grid.Margin = new Thickness( 0, 0, 0, 2 );

			this.Height = 64;

			TapGestureRecognizer viewTapped = new TapGestureRecognizer();
			viewTapped.CommandParameter = this;
			// Passes the negation of the current Expanded value, so each tap alternates between
			// opening and closing the group.
			viewTapped.Tapped += ( sender, e ) =>
			{
				if ( ( Parent == null ) || ( Parent.BindingContext == null ) ) return;
				FoldersViewModel viewModel = ( FoldersViewModel ) Parent.BindingContext;
				LocationGroup group = ( LocationGroup ) this.BindingContext;
				if ( group != null ) viewModel.ToggleGroup( group, !group.Expanded );
			};

            this.View = grid;
            this.View.GestureRecognizers.Add( viewTapped );
        }

        private static Label _GetTitleLabel() {
            Label label = new Label {
                AutomationId = "lblFoldersHeaderTitle",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.MediumFont,
                TextColor = Styling.DarkText
            };
            label.SetBinding( Label.TextProperty, "Title" );
            return label;
        }

        private static Image _GetFolderImage() {
            return new Image {
                BackgroundColor = Color.Transparent,
                ScaleX = 0.75,
                ScaleY = 0.75,
                Source = "OpenFolderBlue.png"
            };
        }

        private static Image _GetStateImage() {
            Image image = new Image {
                BackgroundColor = Color.Transparent
            };
            image.SetBinding( Image.SourceProperty, "StateIcon" );
            return image;
        }

    }
}
