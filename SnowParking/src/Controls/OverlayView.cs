/*
 * Builds a card shown over a dimming layer. A grid of 3 columns and 4 rows holds a
 * half-transparent black box across every cell. In the middle column, the second row holds a gray
 * header with the title and a close button, and the third row holds a white body with the
 * description. Title and Description reach their labels only through the bindable properties'
 * change callbacks. Tapping the close button runs whatever CloseCommand holds.
 */
using System;
using SnowParking.Helpers;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class OverlayView : ContentView
    {
        /// <summary>
        /// Radius shared by the header and body buttons; the BoxViews have square corners, so the
        /// rounded look comes from how each box overlaps its button.
        /// </summary>
        public const int BackgroundCornerRadius = 5;
        /// <summary>
        /// Created during construction by AddBodyContent and AddHeaderContent; the Description and
        /// Title callbacks write straight into these, so they must exist before either property
        /// changes.
        /// </summary>
        private Label descriptionLabel;
        private Label titleLabel;

        public OverlayView()
        {
            Grid grid = CreateGridContent();

            Content = grid;
        }

        public Command CloseCommand
        {
            get { return (Command)GetValue(CloseCommandProperty); }
            set
            {
                SetValue(CloseCommandProperty, value);

                // SetValue has already stored the value; this only queues an extra PropertyChanged
                // for the name on the UI thread, so listeners hear of it after the setter returns.
                Device.BeginInvokeOnMainThread(() => OnPropertyChanged("CloseCommand"));
            }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                SetValue(DescriptionProperty, value);

                Device.BeginInvokeOnMainThread(() => OnPropertyChanged("Description"));
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);

                Device.BeginInvokeOnMainThread(() => OnPropertyChanged("Title"));
            }
        }

        /// <summary>
        /// Must run after CreateGrid, since the spans come from the current counts, 4 rows and 3
        /// columns, so the dimming box covers the whole grid; added first, it draws beneath every
        /// later child.
        /// </summary>
        private Grid AddBackground(Grid grid)
        {
            Color backgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            BoxView backgroundBoxView = CreateBoxView(backgroundColor);

            grid.Children.Add(backgroundBoxView, 0, 0);
            Grid.SetRowSpan(backgroundBoxView, grid.RowDefinitions.Count);
            Grid.SetColumnSpan(backgroundBoxView, grid.ColumnDefinitions.Count);

            return grid;
        }

        private Grid AddBodyContent(Grid grid)
        {
            Color bodyBoxViewColor = Color.White;
            BoxView bodyBoxView = CreateBoxView(bodyBoxViewColor);
            // The square white box leaves its bottom 10 units uncovered, where only the rounded
            // button shows, so the body gets rounded bottom corners and a square top where it
            // meets the header.
            bodyBoxView.Margin = new Thickness(0, 0, 0, 10);

            // Disabled so this rounded button serves only as a shape and takes no taps.
            Button bodyBoxRound = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = bodyBoxViewColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false,
            };

            grid.Children.Add(bodyBoxView, 1, 2);
            grid.Children.Add(bodyBoxRound, 1, 2);

            descriptionLabel = new DescriptionLabel
            {
                Margin = new Thickness(15),
                FontSize = FontHelper.DeviceFontSizeSmall
            };

            grid.Children.Add(descriptionLabel, 1, 2);

            return grid;
        }

        private Grid AddHeaderContent(Grid grid)
        {
            Color overlayHeaderColor = Color.FromHex("ebebeb");
            BoxView overlayHeaderBoxView = CreateBoxView(overlayHeaderColor);
            // The header mirrors the body: only the rounded button shows in the top 10 units,
            // which gives rounded top corners and a square bottom edge against the body.
            overlayHeaderBoxView.Margin = new Thickness(0, 10, 0, 0);

            Button overlayHeaderRound = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = overlayHeaderColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false
            };

            grid.Children.Add(overlayHeaderBoxView, 1, 1);
            grid.Children.Add(overlayHeaderRound, 1, 1);

            // The title sits 4 units above the bottom of the 90-unit header row, and long titles
            // wrap onto more lines.
            titleLabel = new Label
            {
                FontSize = FontHelper.DeviceFontSizeMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["TextDarkGray"],
                Margin = new Thickness(15, 0, 15, 4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.WordWrap
            };

            grid.Children.Add(titleLabel, 1, 1);

            return grid;
        }

        private Grid AddCloseXButton(Grid grid)
        {
            Button closeButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                ImageSource = "IconCloseX.png",
                BackgroundColor = Color.Transparent,
                Margin = 0
            };

            closeButton.Clicked += Closebutton_Clicked;

            // The close button is added last to the header cell, so it draws above the header
            // shapes and title and receives taps in the cell's top-right corner.
            grid.Children.Add(closeButton, 1, 1);

            return grid;
        }

        private void Closebutton_Clicked(object sender, EventArgs e)
        {
            // Runs the bound command with no parameter; when no command is set, a tap does
            // nothing.
            CloseCommand?.Execute(null);
        }

        private BoxView CreateBoxView(Color backgroundColor)
        {
            var result = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = backgroundColor
            };

            return result;
        }

        private Grid CreateGrid()
        {
            Grid grid = new Grid();

            // The side columns keep fixed 30-unit gutters on the left and right, and the middle
            // column takes all remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });

            // The star rows share what is left after the 90-unit header. For a 590-unit height,
            // 500 units remain and are split 30:40:30 into 150, 200 and 150, which leaves equal
            // gaps above the header and below the body.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Star) });

            // With zero spacing the header and body cells stay flush, so their shapes join without
            // a gap.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;

            return grid;
        }

        private Grid CreateGridContent()
        {
            Grid grid = CreateGrid();

            // The call order sets the drawing order: background, then header, then body, then the
            // close button on top. Each step returns the same grid it was given.
            grid = AddBackground(grid);
            grid = AddHeaderContent(grid);
            grid = AddBodyContent(grid);
            grid = AddCloseXButton(grid);

            return grid;
        }

        public static readonly BindableProperty CloseCommandProperty =
            BindableProperty.Create(
                "CloseCommand",
                typeof(Command),
                typeof(OverlayView),
                propertyChanged:
                (bindable, oldValue, newValue) =>
                {
                    var control = (OverlayView)bindable;

                    // Writes the new value back through the CLR setter, which stores it and queues
                    // the main-thread PropertyChanged notification.
                    control.CloseCommand = (Command)newValue;
                });

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(
                "Description",
                typeof(string),
                typeof(OverlayView),
                propertyChanged:
                (bindable, oldValue, newValue) =>
                {
                    var control = (OverlayView)bindable;

                    // The label is not bound; its text is copied here on every change, and a null
                    // value clears it.
                    control.descriptionLabel.Text = (string)newValue;
                });

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                "Title",
                typeof(string),
                typeof(OverlayView),
                propertyChanged:
                (bindable, oldValue, newValue) =>
                {
                    var control = (OverlayView)bindable;

                    // The title text is pushed the same way as the description, so it follows
                    // every change of Title, including null.
                    control.titleLabel.Text = (string)newValue;
                });
    }
}
