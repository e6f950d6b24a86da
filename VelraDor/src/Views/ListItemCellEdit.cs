/*
 * Builds a list row that shows an item's month, day and year, its location code, title, found
 * location and tax rate, beside a checkbox that marks the row selected. The cell's binding context
 * is expected to expose an Item with the displayed fields, an IsSelected flag and three color
 * properties. The checkbox is bound two-way to IsSelected, and its change handler also reports the
 * change to a FoldersViewModel when the parent uses one. Each label comes from a static factory
 * method, and some factories apply shared negative margins to tighten the rows.
 */
using Xamarin.Forms;
using VelraDor.Data;
using VelraDor.Models;
using VelraDor.ViewModels;
using VelraDor.Controls;


namespace VelraDor.Views
{
    public class ListItemCellEdit : ViewCell
    {

        /// <summary>
        /// Negative top margins pull the bottom and middle rows up by 5 and 7 units. The rows are
        /// Auto-sized with RowSpacing 0, so this packs the three text lines closer than their
        /// natural heights.
        /// </summary>
        private static Thickness _BottomRowMargin = new Thickness(0, -5, 0, 0);
        private static Thickness _MiddleRowMargin = new Thickness(0, -7, 0, 0);


        /// <summary>
        /// Runs on every checkbox change, after the two-way binding has pushed the value. If the
        /// parent's context is a FoldersViewModel, the view model's ToggleItemSelection gets the
        /// change. Otherwise the item is updated directly. It returns early when the cell has no
        /// parent or the parent has no binding context, for example before the cell is attached to
        /// a list.
        /// </summary>
        public void CheckboxChanged(object sender, bool isChecked)
        {
            if (this.Parent == null || this.Parent.BindingContext == null)
                return;
            else if (this.Parent.BindingContext is FoldersViewModel)
            {
                var viewModel = this.Parent.BindingContext as FoldersViewModel;
                // The checkbox inherits the cell's binding context, so this is the row's
                // SelectedListItem<Location>.
                var item = (((sender as Checkbox).BindingContext as SelectedListItem<Location>));
                viewModel.ToggleItemSelection(item, isChecked);
            }
            else
            {
                var item = (((sender as Checkbox).BindingContext as SelectedListItem<Location>));
                // With no FoldersViewModel to coordinate selection, the flag is set on the item
                // itself.
                item.IsSelected = isChecked;
            }
        }
        public ListItemCellEdit()
        {

            #region Local controls

            var monthLabel = _GetMonthLabel();
            var dayLabel = _GetDayLabel();
            var yearLabel = _GetYearLabel();
            var locationCodeLabel = _GetLocationCodeLabel();
            var titleLabel = _GetTitleLabel();
            var locationLabel = _GetLocationLabel();
            var rateLabel = _GetRateLabel();
            var rateValue = _GetRateValue();

            // Month, day and year come as separate preformatted strings on Item. They fill the
            // three rows of the date column.
            monthLabel.SetBinding(Label.TextProperty, "Item.MMM");
            dayLabel.SetBinding(Label.TextProperty, "Item.DD");
            yearLabel.SetBinding(Label.TextProperty, "Item.YYYY");
            // The format string wraps the raw code. For example, a LocationCode of "A12" displays
            // as "Location Code: A12".
            locationCodeLabel.SetBinding(Label.TextProperty, "Item.LocationCode", BindingMode.OneWay, null, "Location Code: {0}");
            titleLabel.SetBinding(Label.TextProperty, "Item.Title");
            locationLabel.SetBinding(Label.TextProperty, "Item.FoundLocation");
            rateValue.SetBinding(Label.TextProperty, "Item.SalesTaxRateFormatted");


            var checkbox = new Checkbox
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The two-way binding keeps IsSelected and the checkbox in step in both directions.
            // The CheckedChanged handler below adds the view-model notification on top of that.
            checkbox.SetBinding(Checkbox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
            checkbox.CheckedChanged += CheckboxChanged;

            // Scaling enlarges the drawn checkbox by half. Its column still sizes to the unscaled
            // measure.
            checkbox.ScaleX = 1.5;
            checkbox.ScaleY = 1.5;

            #endregion

            #region Define the cell layout.
            // The grid has four columns: checkbox, date stack, text stack (star width, which takes
            // the remaining space) and tax rate. Each of its three rows is sized to its content.
            var contentGrid = new Grid
            {
                Padding = new Thickness(8, 0, 8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            // These color bindings come from the row's context rather than from Item. They replace
            // the fixed colors set in the factory methods whenever the context supplies them.
            contentGrid.SetBinding(Grid.BackgroundColorProperty, "CellBackgroundColor");
            monthLabel.SetBinding(Label.TextColorProperty, "DateComponentTextColor");
            dayLabel.SetBinding(Label.TextColorProperty, "DateComponentTextColor");
            yearLabel.SetBinding(Label.TextColorProperty, "DateComponentTextColor");
            locationCodeLabel.SetBinding(Label.TextColorProperty, "FieldComponentTextColor");
            titleLabel.SetBinding(Label.TextColorProperty, "FieldComponentTextColor");
            locationLabel.SetBinding(Label.TextColorProperty, "FieldComponentTextColor");
            rateLabel.SetBinding(Label.TextColorProperty, "FieldComponentTextColor");
            rateValue.SetBinding(Label.TextColorProperty, "FieldComponentTextColor");

            // Children.Add takes the column first and then the row. The checkbox sits in column 0,
            // row 1, which centres it against the middle line.
            contentGrid.Children.Add(checkbox, 0, 1);
            contentGrid.Children.Add(monthLabel, 1, 0);
            contentGrid.Children.Add(dayLabel, 1, 1);
            contentGrid.Children.Add(yearLabel, 1, 2);
            contentGrid.Children.Add(locationCodeLabel, 2, 0);
            contentGrid.Children.Add(titleLabel, 2, 1);
            contentGrid.Children.Add(locationLabel, 2, 2);
            contentGrid.Children.Add(rateLabel, 3, 0);
            contentGrid.Children.Add(rateValue, 3, 1);

            // The rate value starts in row 1 and spans rows 1 and 2, below the "Tax Rate" caption
            // in row 0.
            Grid.SetRowSpan(rateValue, 2);

            #endregion

            // Only on iOS, a 2-unit bottom margin leaves a gap under each row's grid.
            if (Device.RuntimePlatform == "iOS")
            {
                contentGrid.Margin = new Thickness(0, 0, 0, 2);
            }

            View = contentGrid;
        }

        /// <summary>
        /// The location code label has no margin because it sits in the top row. Its End vertical
        /// option pushes it down toward the title below.
        /// </summary>
        private static Label _GetLocationCodeLabel()
        {
            return new Label
            {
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
        /// This caption has fixed text and no text binding. It is the only label in column 3's top
        /// row.
        /// </summary>
        private static Label _GetRateLabel()
        {
            return new Label
            {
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
        /// The rate value gets the largest font in the cell and is right-aligned. Tail truncation
        /// cuts long formatted rates at the end instead of wrapping them.
        /// </summary>
        private static Label _GetRateValue()
        {
            return new Label
            {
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
        /// The location label sits in the bottom text row with the 5-unit pull-up. Tail truncation
        /// keeps long locations to a single line.
        /// </summary>
        private static Label _GetLocationLabel()
        {
            return new Label
            {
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

        /// <summary>
        /// The title is bold and medium-sized in the middle text row, with the 7-unit pull-up and
        /// tail truncation.
        /// </summary>
        private static Label _GetTitleLabel()
        {
            return new Label
            {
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
        /// The month label is bottom-aligned in the top row so that it sits against the day below
        /// it. The date labels default to Blue until DateComponentTextColor is bound.
        /// </summary>
        private static Label _GetMonthLabel()
        {
            return new Label
            {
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
        /// The day is the largest date part and sits in the middle row, matching the title's size
        /// and margin.
        /// </summary>
        private static Label _GetDayLabel()
        {
            return new Label
            {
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
        /// The year uses the tiny font and the bottom-row margin, aligned to the top of its row.
        /// </summary>
        private static Label _GetYearLabel()
        {
            return new Label
            {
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
    }
}
