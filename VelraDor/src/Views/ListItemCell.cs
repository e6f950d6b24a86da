/*
 * Builds a list row for a saved location wrapped in SelectedListItem<Location>. The row has four
 * columns: a stacked month/day/year date, then location code, title and found location, then a
 * tax-rate caption and value, then a chevron. Text comes from "Item.*" paths on the wrapper, while
 * the background and text colors come from the wrapper's own color properties. A destructive
 * Delete context action runs DoDelete, which removes the location from the database. It then
 * removes the wrapper from whichever view model owns the list: a flat ListViewModel or the groups
 * of a FoldersViewModel.
 */
using System.Windows.Input;

using VelraDor.Data;
using VelraDor.Models;
using VelraDor.ViewModels;

using Xamarin.Forms;

namespace VelraDor.Views
{
    public class ListItemCell : ViewCell
	{
        /// <summary>
        /// Negative top margins pull the middle row up by 7 and the bottom row up by 5, tightening
        /// the three Auto-height rows so each stack reads as one block.
        /// </summary>
        static Thickness _BottomRowMargin = new Thickness( 0, -5, 0, 0 );
        static Thickness _MiddleRowMargin = new Thickness( 0, -7, 0, 0 );

        public ListItemCell()
        {
            // The command must exist before the context menu item below captures it in its Command
            // property.
            DeleteCommand = new Command( DoDelete );

            Label monthLabel = _GetMonthLabel();
            Label dayLabel = _GetDayLabel();
            Label yearLabel = _GetYearLabel();
            Label locationCodeLabel = _GetLocationCodeLabel();
            Label titleLabel = _GetTitleLabel();
            Label locationLabel = _GetLocationLabel();
            Label rateLabel = _GetRateLabel();
            Label rateValue = _GetRateValue();
            Label chevronLabel = _GetChevronLabel();

            monthLabel.SetBinding( Label.TextProperty, "Item.MMM" );
            dayLabel.SetBinding( Label.TextProperty, "Item.DD" );
            yearLabel.SetBinding( Label.TextProperty, "Item.YYYY" );
            // The format wraps the raw code; for example, a code of A1 shows as "Location Code:
            // A1".
            locationCodeLabel.SetBinding( Label.TextProperty, "Item.LocationCode", BindingMode.OneWay, stringFormat: "Location Code: {0}" );
            titleLabel.SetBinding( Label.TextProperty, "Item.Title" );
            locationLabel.SetBinding( Label.TextProperty, "Item.FoundLocation" );
            rateValue.SetBinding( Label.TextProperty, "Item.SalesTaxRateFormatted" );

            // DoDelete takes no parameter, so CommandParameter is not read; the method uses the
            // cell's own BindingContext instead.
            this.ContextActions.Add( new MenuItem
            {
                IsDestructive = true,
                Text = "Delete",
                Command = DeleteCommand,
                CommandParameter = this,
            } );

            // The columns are date (Auto), details (star, taking the remaining width), tax rate
            // (Auto) and chevron (Auto); the rows are Auto, so the row height follows the tallest
            // label in each row.
            Grid contentGrid = new Grid {
                Padding = new Thickness( 8, 0, 8, 0 ),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            // These color bindings take over from the TextColor values that the factory methods
            // set, so the wrapper decides the colors at run time.
            contentGrid.SetBinding( Grid.BackgroundColorProperty, "CellBackgroundColor" );
            monthLabel.SetBinding( Label.TextColorProperty, "DateComponentTextColor" );
            dayLabel.SetBinding( Label.TextColorProperty, "DateComponentTextColor" );
            yearLabel.SetBinding( Label.TextColorProperty, "DateComponentTextColor" );
            locationCodeLabel.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            titleLabel.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            locationLabel.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            rateLabel.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            rateValue.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            chevronLabel.SetBinding( Label.TextColorProperty, "FieldComponentTextColor" );
            contentGrid.Children.Add( monthLabel, 0, 0 );
            contentGrid.Children.Add( dayLabel, 0, 1 );
            contentGrid.Children.Add( yearLabel, 0, 2 );
            contentGrid.Children.Add( locationCodeLabel, 1, 0 );
            contentGrid.Children.Add( titleLabel, 1, 1 );
            contentGrid.Children.Add( locationLabel, 1, 2 );
            contentGrid.Children.Add( rateLabel, 2, 0 );
            contentGrid.Children.Add( rateValue, 2, 1 );
            contentGrid.Children.Add( chevronLabel, 3, 1 );
            // The rate value spans rows 1 and 2, so the large figure centers beside both the title
            // and the location, under the "Tax Rate" caption in row 0.
            Grid.SetRowSpan( rateValue, 2 );

            // On iOS only, this leaves a 2-unit gap below each row.
            if ( Device.RuntimePlatform == "iOS" ) contentGrid.Margin = new Thickness( 0, 0, 0, 2 );
            this.View = contentGrid;
        }

        public ICommand DeleteCommand { get; private set; }
        /// <summary>
        /// The method deletes from the database first and then updates the bound collection. It
        /// requires the BindingContext to be a SelectedListItem&lt;Location&gt; and Parent to be
        /// set. If the parent context is neither view model type, the database row is still deleted
        /// but the visible list does not change.
        /// </summary>
        public void DoDelete() {
            SelectedListItem<Location> item = (SelectedListItem<Location>)this.BindingContext;

            App.Database.DeleteLocation( item.Item );

            // In the flat list, the wrapper is removed directly from SavedLocations.
            if ( Parent.BindingContext is ViewModels.ListViewModel listViewModel ) {
                listViewModel.SavedLocations.Remove( item );
            } else if ( Parent.BindingContext is FoldersViewModel foldersViewModel ) {
                // Groups are searched in order, and only the first group containing the item loses
                // it. RefreshItems runs once after that removal, and break stops the search. If no
                // group contains the item, nothing is refreshed.
                foreach ( LocationGroup group in foldersViewModel.SavedLocations ) {
                    if ( group.Contains( item ) ) {
                        group.Remove( item );
                        foldersViewModel.RefreshItems();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Placed in row 0; End alignment pushes the code down toward the title beneath it.
        /// </summary>
        private static Label _GetLocationCodeLabel()
        {
            return new Label {
                AutomationId = "lblLocationCode",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Styling.TinyFont,
                TextColor = Styling.DarkText
            };

        }

        /// <summary>
        /// A fixed caption in row 0, right-aligned to sit over the rate value.
        /// </summary>
        private static Label _GetRateLabel()
        {
            return new Label {
                AutomationId = "lblRateLabel",
                Text = "Tax Rate",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Styling.TinyFont,
                TextColor = Styling.DarkText
            };

        }

        /// <summary>
        /// Uses the middle-row margin because the value starts in row 1.
        /// </summary>
        private static Label _GetRateValue()
        {
            return new Label {
                AutomationId = "lblRateValue",
                Margin = _MiddleRowMargin,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.LargeFont,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Styling.DarkText
            };
        }

        /// <summary>
        /// The bottom-row margin and Start alignment pull the location text up under the title.
        /// </summary>
        private static Label _GetLocationLabel()
        {
            return new Label {
                AutomationId = "lblLocation",
                Margin = _BottomRowMargin,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Styling.TinyFont,
                TextColor = Styling.DarkText
            };
        }

        private static Label _GetTitleLabel()
        {
            return new Label {
                AutomationId = "lblTitle",
                Margin = _MiddleRowMargin,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.MediumFont,
                TextColor = Styling.DarkText
            };

        }

        /// <summary>
        /// End alignment pushes the month down against the day label in the next row.
        /// </summary>
        private static Label _GetMonthLabel()
        {
            return new Label {
                AutomationId = "lblMonth",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.SmallFont,
                TextColor = Styling.Blue
            };

        }

        /// <summary>
        /// The day sits in the middle row, between the month above and the year below.
        /// </summary>
        private static Label _GetDayLabel()
        {
            return new Label {
                AutomationId = "lblDay",
                Margin = _MiddleRowMargin,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.MediumFont,
                TextColor = Styling.Blue
            };

        }

        /// <summary>
        /// Start alignment plus the bottom-row margin pull the year up under the day.
        /// </summary>
        private static Label _GetYearLabel()
        {
            return new Label {
                AutomationId = "lblYear",
                Margin = _BottomRowMargin,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Styling.TinyFont,
                TextColor = Styling.Blue
            };

        }

        /// <summary>
        /// A fixed "&gt;" placed in row 1 of the last column, level with the title.
        /// </summary>
        private static Label _GetChevronLabel()
        {
            return new Label {
                AutomationId = "lblChevron",
                Margin = _MiddleRowMargin,
                Text = ">",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Styling.LargeFont,
                TextColor = Styling.DarkText
            };

        }
        


    }
}
