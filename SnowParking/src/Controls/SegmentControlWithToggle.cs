/*
 * Builds a segmented picker over Segment objects in which a segment can be toggled off, with -1
 * meaning nothing is selected. A tap does not change SelectedSegment itself: SetSelectedSegment
 * raises SelectedSegmentChanged with the tapped index, or with -1 when the tapped segment is
 * already selected. The highlight moves only once SelectedSegment is set, either through the
 * bindable property or directly. Taps are ignored for 500 ms after each one. Every non-empty
 * SegmentsList rebuilds the whole grid, and SetTranslationX then hides, places or slides the white
 * highlight to match SelectedSegment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SnowParking.Extensions;
using SnowParking.Helpers;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class SegmentControlWithToggle : ContentView
    {
        // Constants
        public const int DefaultSelectedSegment = -1;
        public const int SegmentControlMargin = 10;
        public const int SelectedSegmentBackgroundMargin = 3;

        /// <summary>
        /// Set while a tap is being handled and cleared 500 ms later on the main thread; taps that
        /// arrive in between are dropped.
        /// </summary>
        private bool isUpdatingSelectedSegment;
        private CustomFrame selectedSegmentBackground;
        private List<Segment> segmentsList = new List<Segment>();
        /// <summary>
        /// -1 means no segment is selected and keeps the highlight hidden.
        /// </summary>
        private int selectedSegment = DefaultSelectedSegment;

        public SegmentControlWithToggle()
        {
            SegmentsList = new List<Segment>();
            // The highlight frame does not exist yet, so this call returns straight away.
            SetTranslationX();
            isUpdatingSelectedSegment = false;
        }

        public double SegmentControlColumnWidth
        {
            // Width after the 10-unit side margins, divided by the segment count: a screen width
            // of 380 with four segments gives 90. Math.Max avoids dividing by zero on an empty
            // list.
            get { return (App.ScreenWidth - SegmentControlMargin * 2) / Math.Max(SegmentsList.Count, 1); }
        }

        public List<Segment> SegmentsList
        {
            get => segmentsList;
            set
            {
                segmentsList = value;
                // InitGrid replaces the grid for any non-empty list, and UpdateLayout then
                // positions the highlight on the new frame. An empty list leaves the old grid in
                // place.
                InitGrid();
                UpdateLayout();
            }
        }

        public Command SetSelectedSegmentCommand { get; set; }

        public int SelectedSegment
        {
            get => selectedSegment;
            set
            {
                if (selectedSegment != value)
                {
                    selectedSegment = value;
                    OnPropertyChanged(nameof(SelectedSegment));
                    // This setter does not write back to the bindable property; it only notifies
                    // and repositions the highlight.
                    SetTranslationX();
                }
            }
        }

        public static BindableProperty SegmentsListProperty = BindableProperty.Create(
            nameof(SegmentsList),
            typeof(List<Segment>),
            typeof(SegmentControlWithToggle),
            defaultValue: new List<Segment>(),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentControlWithToggle)bindable).SegmentsList = newValue as List<Segment>);

        public static BindableProperty SelectedSegmentProperty = BindableProperty.Create(
            nameof(SelectedSegment),
            typeof(int),
            typeof(SegmentControlWithToggle),
            defaultValue: DefaultSelectedSegment,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentControlWithToggle)bindable).SelectedSegment = (int)newValue);

        public event EventHandler<int> SelectedSegmentChanged;

        private void AddBackground(Grid grid)
        {
            var color = (Color)Application.Current.Resources["SegmentControlBackgroundGray"];

            var backgroundButton = new Button
            {
                HeightRequest = 36,
                CornerRadius = 6,
                BackgroundColor = color,
                Margin = new Thickness(SegmentControlMargin, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            };

            grid.Children.Add(backgroundButton, 0, 1);
            Grid.SetColumnSpan(backgroundButton, grid.ColumnDefinitions.Count);
        }

        private void AddSegmentButtons(Grid grid)
        {
            var column = 1;
            foreach (var segment in SegmentsList)
            {
                var button = CreateButton(segment.Title, column - 1);
                grid.Children.Add(button, column, 1);
                column++;
            }
        }

        private void AddSelectedSegmentButton(Grid grid)
        {
            selectedSegmentBackground = new CustomFrame
            {
                HeightRequest = 30,
                CornerRadius = 6,
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                WidthRequest = SegmentControlColumnWidth - (SelectedSegmentBackgroundMargin * 2),
            };

            grid.Children.Add(selectedSegmentBackground, 1, 1);
            // Spans only the segment columns, starting at column 1, so its TranslationX is
            // measured from the left edge of the first segment.
            Grid.SetColumnSpan(selectedSegmentBackground, grid.ColumnDefinitions.Count - 2);
            SetTranslationX();
        }

        private void InitGrid()
        {
            // The old grid is dropped before the new one is built, so the buttons, columns and
            // highlight match the list that was just assigned.
            if (!SegmentsList.NullOrEmpty())
            {
                if (Content != null)
                    base.Content = null;

                var grid = CreateGrid();
                AddBackground(grid);
                AddSelectedSegmentButton(grid);
                AddSegmentButtons(grid);
                base.Content = grid;
            }
        }

        private void SetTranslationX()
        {
            if (selectedSegmentBackground == null)
                return;

            // With no segments or no selection the highlight is hidden and parked at the 3-unit
            // inset.
            if (SegmentsList.NullOrEmpty() || SelectedSegment == DefaultSelectedSegment)
            {
                selectedSegmentBackground.Opacity = 0;
                selectedSegmentBackground.TranslationX = SelectedSegmentBackgroundMargin;
            }
            else if (selectedSegmentBackground.Opacity == 0)
            {
                // Coming out of the hidden state, the highlight jumps straight to its place and
                // then shows, instead of sliding in from where it was parked. For example, index 1
                // with 90-unit columns puts it at 93.
                var translationXValue = (this.selectedSegment * SegmentControlColumnWidth) + SelectedSegmentBackgroundMargin;
                selectedSegmentBackground.TranslationX = translationXValue;
                selectedSegmentBackground.Opacity = 1;
            }
            else
            {
                // Already visible, so it slides to the new segment over 250 ms on the main thread.
                Device.BeginInvokeOnMainThread(async () => await AnimateToCurrentSegment());
            }
        }

        private async Task AnimateToCurrentSegment()
        {
            // There is no null check here; this method is called only from SetTranslationX, which
            // has already checked the frame.
            double translationXValue = (selectedSegment * SegmentControlColumnWidth) + SelectedSegmentBackgroundMargin;
            await selectedSegmentBackground.TranslateTo(translationXValue, 0, 250);
        }

        private Button CreateButton(string buttonText, int index)
        {
            var button = new Button
            {
                Text = buttonText,
                TextColor = (Color)Application.Current.Resources["BrandDarkBlue"],
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = SegmentControlColumnWidth,
                HeightRequest = 36,
            };
            // The lambda captures this button's index; the command does not read CommandParameter.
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

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SegmentControlMargin) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(36) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(SegmentControlMargin) });

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SegmentControlMargin) });

            // Columns: a fixed 10-unit margin, one equal star column per segment, then another
            // 10-unit margin, so segment i sits in column i + 1.
            for (int i = 0; i < SegmentsList.Count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(SegmentControlMargin) });

            return grid;
        }

        private void SetSelectedSegment(int newSelectedSegment)
        {
            // A tap within 500 ms of the previous one is ignored.
            if (this.isUpdatingSelectedSegment)
                return;

            this.isUpdatingSelectedSegment = true;
            try
            {
                // Tapping the segment that is already selected sends -1, which toggles the
                // selection off.
                if (SelectedSegment == newSelectedSegment)
                    newSelectedSegment = DefaultSelectedSegment;

                // Only the event is raised; SelectedSegment and the highlight stay as they are
                // until something sets SelectedSegment.
                SelectedSegmentChanged?.Invoke(this, newSelectedSegment);
            }
            catch (Exception e)
            {
                LogHelper.LogError(e, $"Error setting selected segment to value: {newSelectedSegment}");
            }
            finally
            {
                // The flag is cleared after the delay even when a handler throws.
                ResetIsUpdatingSelectedSegmentWithDelay();
            }
        }

        private void ResetIsUpdatingSelectedSegmentWithDelay()
        {
            const int resetingDelay = 500; // milliseconds
            // Fire-and-forget: the delay runs on a background task, and the flag is reset on the
            // main thread, where button taps are handled.
            Task.Run(async () =>
            {
                await Task.Delay(resetingDelay);
                Device.BeginInvokeOnMainThread(() => isUpdatingSelectedSegment = false);
            })
            .ConfigureAwait(false);
        }

        private void UpdateLayout()
        {
            if (SegmentsList.NullOrEmpty())
                return;

            // Until InitGrid has built a grid, there is no highlight to position.
            if (Content == null)
                return;

            SetTranslationX();
        }
    }
}
