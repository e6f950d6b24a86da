/*
 * Builds a list header row for a group of saved locations: a folder icon, a bound bold title and a
 * bound state icon in a three-column grid. Tapping the row asks the list's FoldersViewModel to
 * flip the group's Expanded state. The cell therefore depends on its parent's binding context
 * being that view model and on its own binding context being a LocationGroup.
 */
using Xamarin.Forms;
using VelraDor.Data;
using VelraDor.ViewModels;

namespace VelraDor.Views
{
    public class FoldersHeaderCell : ViewCell
    {
        public FoldersHeaderCell()
        {
            var lblTitle = _GetTitleLabel();
            var imgFolder = _GetFolderImage();
            var imgState = _GetStateImage();

            // Layout
            var grid = new Grid
            {
                Padding = new Thickness(8, 0, 8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // The two Auto columns size to the icons, and the star column gives the title the rest
            // of the width, where TailTruncation cuts long titles.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The row color, title and state icon are bound by name to the item's
            // CellBackgroundColor, Title and StateIcon. Renaming those members silently breaks the
            // bindings.
            grid.SetBinding(Grid.BackgroundColorProperty, "CellBackgroundColor");

            grid.Children.Add(imgFolder, 0, 0);
            grid.Children.Add(lblTitle, 1, 0);
            grid.Children.Add(imgState, 2, 0);

            if (Device.RuntimePlatform == "iOS")
                grid.Margin = new Thickness(0, 0, 0, 2);

            Height = 64;

            // Tap to toggle state
            var tap = new TapGestureRecognizer { CommandParameter = this };
            tap.Tapped += (sender, e) =>
            {
                // Ignores taps until the cell is attached to a parent that has a binding context.
                // The casts below throw if either context is of another type.
                if (Parent == null || Parent.BindingContext == null)
                    return;

                // Grab our custom layout, and category item
                var viewModel = (FoldersViewModel)Parent.BindingContext;
                var item = (LocationGroup)this.BindingContext;

                // Passes the opposite of the current state, so each tap alternates between
                // expanded and collapsed.
                if (item != null)
                    viewModel.ToggleGroup(item, !item.Expanded);
            };

            View = grid;
            View.GestureRecognizers.Add(tap);
        }

        static Image _GetFolderImage()
        {
            return new Image
            {
                Source = "OpenFolderBlue.png",
                BackgroundColor = Color.Transparent,
                ScaleX = 0.75,
                ScaleY = 0.75
            };
        }

        static Label _GetTitleLabel()
        {
            var lblTitle = new Label()
            {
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

            lblTitle.SetBinding(Label.TextProperty, "Title");

            return lblTitle;
        }
        static Image _GetStateImage()
        {
            var img = new Image
            {
                BackgroundColor = Color.Transparent
            };

            img.SetBinding(Image.SourceProperty, "StateIcon");

            return img;
        }
    }
}
