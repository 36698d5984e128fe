/*
 * Builds an overlay that dims whatever lies behind it and shows a card with a grey header and a
 * white scrolling body. The card holds a title, an hours line, a per-day image and formatted
 * parking and no-parking text. The constructor builds the layout in a fixed order: grid, dimming
 * layer, header, body, close button. It keeps the image and labels in fields, then loads the day-1
 * content. Each bindable property pushes its value into one of those kept controls from its change
 * callback, and CurrentSegmentIndex picks both the day image and the day text. Tapping the X runs
 * CloseCommand if one is set.
 */
using System;
using SnowParking.Helpers;
using SnowParking.Localization;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class ParkingRulesOverlayView : ContentView
    {
        /// <summary>
        /// Corner radius shared by the header and body buttons, which supply the card's rounded
        /// corners.
        /// </summary>
        public const int BackgroundCornerRadius = 5;

        /// <summary>
        /// The change callback writes back through the CLR setter, so a value set by a binding also
        /// raises the extra PropertyChanged notification queued there.
        /// </summary>
        public static readonly BindableProperty CloseCommandProperty =
        BindableProperty.Create(
            nameof(CloseCommand),
            typeof(Command),
            typeof(ParkingRulesOverlayView),
            default(Command),
            propertyChanged: (bindable, oldValue, newValue) => ((ParkingRulesOverlayView)bindable).CloseCommand = (Command)newValue);

        /// <summary>
        /// Runs SetDayImageSource on every change; for example, a new index of 1 shows Day2.png and
        /// the day-2 texts. The default is 0, and an unchanged value fires no callback, so the
        /// constructor applies index 0 itself.
        /// </summary>
        public static readonly BindableProperty CurrentSegmentIndexProperty =
        BindableProperty.Create(
            nameof(CurrentSegmentIndex),
            typeof(int),
            typeof(ParkingRulesOverlayView),
            default(int),
            propertyChanged: (bindable, oldValue, newValue) => ((ParkingRulesOverlayView)bindable).SetDayImageSource((int)newValue));

        /// <summary>
        /// Writes plain Text into the same label that SetDescriptionText fills with FormattedText,
        /// so whichever is set last is what the label shows.
        /// </summary>
        public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create(
            nameof(Description),
            typeof(string),
            typeof(ParkingRulesOverlayView),
            default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ParkingRulesOverlayView)bindable).descriptionLabel.Text = (string)newValue);

        /// <summary>
        /// Shown above the day image in the scrolling body, not in the header.
        /// </summary>
        public static readonly BindableProperty HoursTextProperty =
        BindableProperty.Create(
            nameof(HoursText),
            typeof(string),
            typeof(ParkingRulesOverlayView),
            default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ParkingRulesOverlayView)bindable).titleHoursLabel.Text = (string)newValue);

        /// <summary>
        /// Shown in the grey header row, centred and word-wrapped.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(ParkingRulesOverlayView),
            default(string),
            propertyChanged: (bindable, oldValue, newValue) => ((ParkingRulesOverlayView)bindable).titleLabel.Text = (string)newValue);

        /// <summary>
        /// These controls are created inside CreateGridContent and are null until it runs; the
        /// property callbacks and SetDayImageSource dereference them.
        /// </summary>
        private Image dayImage;

        private Label descriptionLabel;

        private Label titleHoursLabel;

        private Label titleLabel;

        public ParkingRulesOverlayView()
        {
            var grid = this.CreateGridContent();
            this.Content = grid;
            // Must come after CreateGridContent, because it uses dayImage and descriptionLabel,
            // which are created there.
            this.SetDayImageSource(0);
        }

        public Command CloseCommand
        {
            get { return (Command)GetValue(CloseCommandProperty); }
            set
            {
                this.SetValue(CloseCommandProperty, value);
                // The notification is queued to the main thread, so listeners get it only after
                // SetValue has stored the value and this setter has returned.
                Device.BeginInvokeOnMainThread(() => this.OnPropertyChanged(nameof(this.CloseCommand)));
            }
        }

        public int CurrentSegmentIndex
        {
            get { return (int)GetValue(CurrentSegmentIndexProperty); }
            set
            {
                this.SetValue(CurrentSegmentIndexProperty, value);
                Device.BeginInvokeOnMainThread(() => this.OnPropertyChanged(nameof(this.CurrentSegmentIndex)));
            }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                this.SetValue(DescriptionProperty, value);
                Device.BeginInvokeOnMainThread(() => this.OnPropertyChanged(nameof(this.Description)));
            }
        }

        public string HoursText
        {
            get { return (string)GetValue(HoursTextProperty); }
            set
            {
                this.SetValue(HoursTextProperty, value);
                Device.BeginInvokeOnMainThread(() => this.OnPropertyChanged(nameof(this.HoursText)));
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                this.SetValue(TitleProperty, value);
                Device.BeginInvokeOnMainThread(() => this.OnPropertyChanged(nameof(this.Title)));
            }
        }

        private Grid AddBackground(Grid grid)
        {
            // https://stackoverflow.com/questions/35491867/how-to-make-a-transparent-background-with-a-semi-transparent-mask-xamarin-for
            var backgroundBoxView = this.CreateBoxView(Color.FromRgba(0, 0, 0, .5));

            // Added first so the header, body and button children added later draw on top of it.
            // It starts at cell 0,0 and is stretched over all rows and columns the grid already
            // has (4 rows, 3 columns), so CreateGrid must run before it.
            grid.Children.Add(backgroundBoxView, 0, 0);

            Grid.SetRowSpan(backgroundBoxView, grid.RowDefinitions.Count);
            Grid.SetColumnSpan(backgroundBoxView, grid.ColumnDefinitions.Count);

            return grid;
        }

        private Grid AddBodyContent(Grid grid)
        {
            var bodyColor = Color.White;
            var bodyMargin = 10;
            var bodyOffset = new Thickness(0, 0, 0, bodyMargin);
            var bodyBoxView = this.CreateBoxView(bodyColor);
            // The disabled button is drawn over this box and fills the cell with rounded corners.
            // The box beneath fills everything except the bottom 10 units, so it squares off the
            // top corners and only the bottom corners stay rounded.
            bodyBoxView.Margin = bodyOffset;
            var bodyButton = new Button
            {
                BackgroundColor = bodyColor,
                CornerRadius = BackgroundCornerRadius,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
            };

            // Column 1, row 2: the star-sized body row between the header and the bottom margin
            // row.
            grid.Children.Add(bodyBoxView, 1, 2);
            grid.Children.Add(bodyButton, 1, 2);

            // SetDayImageSource replaces this source as soon as the constructor has built the
            // grid.
            this.dayImage = new Image
            {
                Source = "Day1.png",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 174,
                Aspect = Aspect.AspectFit,
            };

            this.descriptionLabel = new DescriptionLabel();

            this.titleHoursLabel = new DescriptionLabel();

            StackLayout scrollViewStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 6, 0, 0),
                Children =
                {
                   this.titleHoursLabel,
                   this.dayImage,
                   this.descriptionLabel,
                },
            };
            // Added after the box and button so the text sits above them; it scrolls when the day
            // text is taller than the body row.
            var scrollView = new ScrollView { Content = scrollViewStackLayout };

            grid.Children.Add(scrollView, 1, 2);

            return grid;
        }

        private Grid AddHeaderContent(Grid grid)
        {
            var headerColor = Color.FromHex("ebebeb");
            var headerMargin = 10;
            var headerOffset = new Thickness(0, headerMargin, 0, 0);
            var headerBoxView = this.CreateBoxView(headerColor);
            // This mirrors the body: the box leaves the top 10 units uncovered, so the header
            // button keeps rounded top corners and gets square bottom corners where it meets the
            // body.
            headerBoxView.Margin = headerOffset;
            var headerButton = new Button
            {
                BackgroundColor = headerColor,
                CornerRadius = BackgroundCornerRadius,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
            };

            grid.Children.Add(headerBoxView, 1, 1);
            grid.Children.Add(headerButton, 1, 1);

            this.titleLabel = new Label()
            {
                FontSize = FontHelper.DeviceFontSizeMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"],
                Margin = new Thickness(15, 0, 15, 4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            grid.Children.Add(this.titleLabel, 1, 1);

            return grid;
        }

        private Grid AddCloseXButton(Grid grid)
        {
            // Added last to the header cell and aligned to the end, so it sits on top of the
            // disabled header button at the card's right edge.
            var closeXImage = new Button()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "IconCloseX.png",
                BackgroundColor = Color.Transparent,
                Margin = 0,
            };
            closeXImage.Clicked += this.Closebutton_Clicked;
            grid.Children.Add(closeXImage, 1, 1);

            return grid;
        }

        private void Closebutton_Clicked(object sender, EventArgs e)
        {
            // With no command set, a tap does nothing; the command always receives a null
            // parameter.
            this.CloseCommand?.Execute(null);
        }

        private BoxView CreateBoxView(Color backgroundColor)
        {
            return new BoxView
            {
                BackgroundColor = backgroundColor,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
        }

        private Grid CreateGrid()
        {
            var grid = new Grid();

            // The fixed 15-unit side columns hold only the dimming layer, so it shows beside the
            // card; the middle column takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });

            // The 60-unit header row is taken out first, and the rest of the height is split
            // 10:80:10. On a view 760 units tall that gives 70, 560 and 70.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });

            // Zero spacing keeps the header and body rows touching, so their squared-off corners
            // meet without a gap.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;

            return grid;
        }

        private Grid CreateGridContent()
        {
            var grid = this.CreateGrid();

            // Call order sets drawing order, because later children are drawn over earlier ones in
            // the same cell.
            grid = this.AddBackground(grid);
            grid = this.AddHeaderContent(grid);
            grid = this.AddBodyContent(grid);
            grid = this.AddCloseXButton(grid);

            return grid;
        }

        private void SetDescriptionText(int day)
        {
            Span parkingTitleSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = FontHelper.DeviceFontSizeMedium } ;
            Span parkingDescriptionSpan = new Span();
            Span noParkingTitleSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = FontHelper.DeviceFontSizeMedium };
            Span noParkingDescriptionSpan = new Span();

            // Day 0 gives empty texts, leaving only the appended line breaks; any day other than
            // 0, 1 or 2 uses the day-3 texts.
            var parkingTitleText = day == 0 ? string.Empty : AppResources.MapViewOverlayTitleParking;
            // A backslash followed by n in a resource string becomes a real line break. The
            // trailing breaks space the sections: a heading ends its line plus one blank line, and
            // the parking text adds a second blank line before the no-parking heading.
            parkingTitleText = parkingTitleText.Replace("\\n", "\n") + "\n\n";

            var parkingDescriptionText =
            day == 0 ? string.Empty :
            day == 1 ? AppResources.MapViewOverlayDay1DescriptionParking :
            day == 2 ? AppResources.MapViewOverlayDay2DescriptionParking :
            AppResources.MapViewOverlayDay3DescriptionParking;
            parkingDescriptionText = parkingDescriptionText.Replace("\\n", "\n") + "\n\n\n";

            var noParkingTitleText = day == 0 ? string.Empty : AppResources.MapViewOverlayTitleNoParking;
            noParkingTitleText = noParkingTitleText.Replace("\\n", "\n") + "\n\n";

            var noParkingDescriptionText =
            day == 0 ? string.Empty :
            day == 1 ? AppResources.MapViewOverlayDay1DescriptionNoParking :
            day == 2 ? AppResources.MapViewOverlayDay2DescriptionNoParking :
            AppResources.MapViewOverlayDay3DescriptionNoParking;
            noParkingDescriptionText = noParkingDescriptionText.Replace("\\n", "\n") + "\n";

            // A fresh FormattedString is made on each call, so the previous day's spans are
            // dropped rather than appended to.
            this.descriptionLabel.FormattedText = new FormattedString();

            parkingTitleSpan.Text = parkingTitleText;

            noParkingTitleSpan.Text = noParkingTitleText;

            parkingDescriptionSpan.Text = parkingDescriptionText;

            noParkingDescriptionSpan.Text = noParkingDescriptionText;

            // Span order fixes the reading order: bold parking heading, its text, bold no-parking
            // heading, its text.
            this.descriptionLabel.FormattedText.Spans.Add(parkingTitleSpan);
            this.descriptionLabel.FormattedText.Spans.Add(parkingDescriptionSpan);
            this.descriptionLabel.FormattedText.Spans.Add(noParkingTitleSpan);

            this.descriptionLabel.FormattedText.Spans.Add(noParkingDescriptionSpan);
        }

        private void SetDayImageSource(int currentIndex)
        {
            // Converts the zero-based segment index to a one-based day: index 0 gives Day1.png and
            // the day-1 texts, and index 2 gives Day3.png.
            var currentDay = currentIndex + 1;

            // Only an index of -1 reaches this branch; it clears the image but leaves the previous
            // description in place.
            if (currentDay == 0)
            {
                this.dayImage.Source = null;
            }
            else
            {
                this.dayImage.Source = ImageSource.FromFile($"Day{currentDay}.png");
                this.SetDescriptionText(currentDay);
            }
        }
    }
}
