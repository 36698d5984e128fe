/*
 * Builds a horizontal segmented picker: a gray rounded strip, one transparent text button per
 * string in SegmentsList, and a white highlight that slides under the chosen button. The grid is
 * built once, the first time a non-empty list is assigned; after that a new list only re-runs the
 * highlight animation. A tap goes through SetSelectedSegment, which checks the index, sets
 * SelectedSegment and raises SelectedSegmentChanged. SelectedSegment keeps its backing field and
 * the bindable SelectedSegmentProperty in step, and moves the highlight to the segment index times
 * the column width plus a 3-unit inset.
 */
using SnowParking.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class SegmentControl : ContentView
    {
        // Constants
        public const int SegmentControlMargin = 10;
        /// <summary>
        /// Inset of the white highlight inside its column: it is 6 units narrower than the column
        /// and shifted 3 units to the right.
        /// </summary>
        public const int SelectedSegmentBackgroundMargin = 3;

        /// <summary>
        /// Created by AddSelectedSegmentButton and null until the grid is built, which
        /// AnimateToCurrentSegment checks before moving it.
        /// </summary>
        private Button selectedSegmentBackground;
        private int selectedSegment;
        private List<string> segmentsList = new List<string>();

        public SegmentControl()
        {
            SegmentsList = new List<string>();
            // The field already starts at 0, so this assignment changes nothing and starts no
            // animation.
            SelectedSegment = 0;
        }

        public double SegmentControlColumnWidth
        {
            // Width left after the 10-unit margins on both sides, split evenly: with a screen
            // width of 380 and four segments each column is 90. Math.Max keeps an empty list from
            // dividing by zero.
            get { return (App.ScreenWidth - SegmentControlMargin * 2) / Math.Max(SegmentsList.Count, 1); }
        }

        public List<string> SegmentsList
        {
            get => segmentsList;
            // Only the first non-empty list builds the grid; later lists keep the existing columns
            // and buttons and only re-run the highlight animation.
            set
            {
                segmentsList = value;
                UpdateLayout();
            }
        }

        public Command SetSelectedSegmentCommand { get; set; }

        public int SelectedSegment
        {
            get => selectedSegment;
            set
            {
                // The equality check also ends the round trip through SetValue and the bindable
                // property's changed callback, which writes the same value back into this setter.
                if (selectedSegment != value)
                {
                    selectedSegment = value;
                    // Writes the bindable value too, so a TwoWay binding carries user taps back.
                    SetValue(SelectedSegmentProperty, value);
                    OnPropertyChanged(nameof(SelectedSegment));
                    // Queued to the main thread because the animation changes the view; before the
                    // grid exists it returns without doing anything.
                    Device.BeginInvokeOnMainThread(async () => await AnimateToCurrentSegment());
                }
            }
        }

        /// <summary>
        /// Setting this bindable property writes the plain SelectedSegment property, which writes
        /// back to the bindable value, so the TwoWay default carries user taps to the binding
        /// source.
        /// </summary>
        public static BindableProperty SelectedSegmentProperty = BindableProperty.Create(
            nameof(SelectedSegment),
            typeof(int),
            typeof(SegmentControl),
            defaultValue: -1,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentControl)bindable).SelectedSegment = (int)newValue);

        public event EventHandler<int> SelectedSegmentChanged;

        private void AddBackground(Grid grid)
        {
            var color = (Color)App.Current.Resources["SegmentControlBackgroundGray"];

            var backgroundButton = new Button
            {
                HeightRequest = 36,
                CornerRadius = 6,
                BackgroundColor = color,
                Margin = new Thickness(SegmentControlMargin, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };

            // Column 0 with a span of every column makes the strip cover the full width, and its
            // 10-unit horizontal margin pulls it back in line with the segment columns.
            grid.Children.Add(backgroundButton, 0, 1);
            Grid.SetColumnSpan(backgroundButton, grid.ColumnDefinitions.Count);
        }

        private void AddSegmentButtons(Grid grid)
        {
            // Column 0 is the left margin column, so the first segment goes in column 1 and gets
            // index 0.
            var column = 1;
            foreach (var segment in SegmentsList)
            {
                var button = CreateButton(segment, column - 1);
                grid.Children.Add(button, column, 1);
                column++;
            }
        }

        /// <summary>
        /// Adds the highlight before the segment buttons so it is drawn beneath their text. It
        /// starts in column 1, spans only the segment columns, and is aligned to the start so its
        /// TranslationX is measured from the left edge of the first segment.
        /// </summary>
        private void AddSelectedSegmentButton(Grid grid)
        {
            selectedSegmentBackground = new Button
            {
                HeightRequest = 30,
                CornerRadius = 6,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                WidthRequest = SegmentControlColumnWidth - (SelectedSegmentBackgroundMargin * 2),
            };

            grid.Children.Add(selectedSegmentBackground, 1, 1);
            Grid.SetColumnSpan(selectedSegmentBackground, grid.ColumnDefinitions.Count - 2);
            Device.BeginInvokeOnMainThread(async () => await AnimateToCurrentSegment());
        }

        private async Task AnimateToCurrentSegment()
        {
            if (selectedSegmentBackground == null)
                return;

            if (this.SegmentsList.Count == 0)
            {
                selectedSegmentBackground.TranslationX = 0;
                return;
            }

            // For index 2 with 90-unit columns: 2 × 90 + 3 = 183.
            double translationXValue = (selectedSegment * SegmentControlColumnWidth) + SelectedSegmentBackgroundMargin;
            await selectedSegmentBackground.TranslateTo(translationXValue, 0, 250);
        }

        private Button CreateButton(string buttonText, int index)
        {
            var button = new Button
            {
                Text = buttonText,
                TextColor = (Color)App.Current.Resources["BrandDarkBlue"],
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = SegmentControlColumnWidth,
                HeightRequest = 36,
            };
            // The lambda captures this button's index; CommandParameter is set as well, but this
            // command does not read it.
            button.Command = new Command(() => SetSelectedSegment(index));
            button.CommandParameter = index;
            return button;
        }

        private Grid CreateGrid()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
            };

            // Rows of 10, 36 and 10 units; every element is placed in the middle row.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SegmentControlMargin) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(36) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SegmentControlMargin) });

            // One fixed 10-unit column, one equal star column per segment, then another 10-unit
            // column, so segment i sits in column i + 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SegmentControlMargin) });

            for (int i = 0; i < SegmentsList.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SegmentControlMargin) });

            return grid;
        }

        private bool GetIsValidIndex(int index)
        {
            return index >= 0 && index < SegmentsList.Count;
        }

        private void SetSelectedSegment(int newSelectedSegment)
        {
            // Out-of-range indices, including any tap while the list is empty, are dropped without
            // raising the event.
            if (!GetIsValidIndex(newSelectedSegment))
                return;

            try
            {
                if (SelectedSegment != newSelectedSegment)
                {
                    SelectedSegment = newSelectedSegment;
                    // The event fires only for an actual change and carries the new index.
                    SelectedSegmentChanged?.Invoke(this, SelectedSegment);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the setter or from event handlers are logged and not rethrown.
                LogHelper.LogError(e, $"Error setting selected segment to value: {newSelectedSegment}");
            }
        }

        private void UpdateLayout()
        {
            // An empty list leaves the current content as it is.
            if (SegmentsList.Count == 0)
                return;

            if (Content == null)
            {
                var grid = CreateGrid();
                AddBackground(grid);
                AddSelectedSegmentButton(grid);
                AddSegmentButtons(grid);
                base.Content = grid;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => await AnimateToCurrentSegment());
            }
        }
    }
}
