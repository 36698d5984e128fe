/*
 * Shows a dimmed full-view overlay that announces a newer app version. A half-transparent black
 * layer covers a 3x4 grid. Over it sit a gray header card with a title and a white body card with
 * a description that has the version filled in, plus a button. The constructor builds everything
 * once through CreateGridContent, which runs CreateGrid and then adds the background, header, body
 * and button, in that order. Later children draw over earlier ones, so this order sets the
 * stacking. The two labels made during the build hold the Title and Description values, and the
 * button runs ButtonCommand if one is set.
 */
using System;
using SnowParking.Helpers;
using SnowParking.Localization;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class AppVersionAvailableView : ContentView
    {
        // Define the binding backing. Changing the default value will change the initial value of the binding.
        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(
                propertyName: "ButtonCommand",
                returnType: typeof(Command),
                declaringType: typeof(AppVersionAvailableView),
                defaultValue: default(Command),
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) => ((AppVersionAvailableView)bindable).ButtonCommand = (Command)newValue);

        /// <summary>
        /// The callback routes a bound value into the Description setter, which is the only place
        /// descriptionLabel gets updated. The stored bindable value stays the raw version, while
        /// the Description getter returns the filled-in label text.
        /// </summary>
        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(
                propertyName: "Description",
                returnType: typeof(string),
                declaringType: typeof(AppVersionAvailableView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) => ((AppVersionAvailableView)bindable).Description = (string)newValue);

        /// <summary>
        /// Setting Title in code writes only to titleLabel and does not update this bindable value,
        /// so GetValue(TitleProperty) can differ from Title.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: "Title",
                returnType: typeof(string),
                declaringType: typeof(AppVersionAvailableView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) => ((AppVersionAvailableView)bindable).Title = (string)newValue);

        /// <summary>
        /// Corner radius of the disabled buttons that act as rounded card backgrounds in the header
        /// and body cells.
        /// </summary>
        public const int BackgroundCornerRadius = 5;

        /// <summary>
        /// Assigned in AddBodyContent and AddHeaderContent during the constructor; the Description
        /// and Title accessors read them, so they need the grid to be built first.
        /// </summary>
        Label descriptionLabel;
        Label titleLabel;

        public AppVersionAvailableView()
        {
            var gridContent = CreateGridContent();
            Content = gridContent;
        }

        public Command ButtonCommand
        {
            get
            {
                return (Command)GetValue(ButtonCommandProperty);
            }
            set
            {
                SetValue(ButtonCommandProperty, value);
                // Posted to the main thread, so the notification arrives after the setter has
                // returned rather than inside it.
                Device.BeginInvokeOnMainThread(() => OnPropertyChanged("ButtonCommand"));
            }
        }

        public string Description
        {
            get
            {
                return descriptionLabel.Text;
            }
            set
            {
                // Fills the version into the localized template. For value "2.3", each
                // "***replace-version***" in the template becomes "2.3". A null value removes the
                // marker, because string.Replace treats a null replacement as empty.
                var description = AppResources.AppVersionAvailableDescription;
                description = description.Replace("***replace-version***", value);
                descriptionLabel.Text = description;
            }
        }

        public string Title
        {
            get
            {
                return titleLabel.Text;
            }
            set
            {
                // Replaces the localized default title that AddHeaderContent put on the label.
                titleLabel.Text = value;
            }
        }

        Grid AddBackground(Grid grid)
        {
            // Half-opaque black dims whatever is behind the overlay.
            Color backgroundColor = Color.FromRgba(0, 0, 0, 0.5);

            BoxView box = CreateBoxView(backgroundColor);

            // Add box at row 0 and column 0, to start
            grid.Children.Add(box, 0, 0);

            // Set span for the box view to be all the rows/columns available in the grid
            Grid.SetRowSpan(box, grid.RowDefinitions.Count);
            // Uses the counts from CreateGrid, 4 rows and 3 columns, so the dimming covers every
            // cell; the grid must already have its definitions when this runs.
            Grid.SetColumnSpan(box, grid.ColumnDefinitions.Count);

            return grid;
        }

        Grid AddBodyContent(Grid grid)
        {
            Color backgroundColor = Color.White;

            BoxView box = CreateBoxView(backgroundColor);
            // The box hides the rounded button underneath except in its 10-unit bottom margin. The
            // card therefore shows square top corners where it meets the header and rounded bottom
            // corners.
            box.Margin = new Thickness(0, 0, 0, 10);

            // Disabled so it never reacts to taps; it only draws the rounded white shape in the
            // same color as the box.
            var button = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false
            };

            // Column 1, row 2 is the middle star-width column and the 140-unit row. The box and
            // button go in first so the label and action button draw on top of them.
            grid.Children.Add(box, 1, 2);
            grid.Children.Add(button, 1, 2);

            // Shares its cell with the action button, which AddButton later pins to the bottom of
            // the same cell.
            descriptionLabel = new DescriptionLabel
            {
                Margin = new Thickness(15),
                FontSize = FontHelper.DeviceFontSizeSmall
            };

            grid.Children.Add(descriptionLabel, 1, 2);

            return grid;
        }

        Grid AddHeaderContent(Grid grid)
        {
            Color backgroundColor = Color.FromHex("ebebeb");

            BoxView box = CreateBoxView(backgroundColor);
            // Top margin mirrors the body: the header shows rounded top corners and a square
            // bottom edge that meets the body card.
            box.Margin = new Thickness(0, 10, 0, 0);

            var button = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false
            };

            // Column 1, row 1 is the 60-unit row directly above the body cell, so the two cards
            // touch because the grid has zero spacing.
            grid.Children.Add(box, 1, 1);
            grid.Children.Add(button, 1, 1);

            // Starts with the localized title; the Title property can overwrite it later.
            titleLabel = new Label
            {
                Text = AppResources.AppVersionAvailableTitle,
                FontSize = FontHelper.DeviceFontSizeMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["TextDarkGray"],
                Margin = new Thickness(15, 0, 15, 4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            grid.Children.Add(titleLabel, 1, 1);

            return grid;
        }

        Grid AddButton(Grid grid)
        {
            // Aligned to the end of the 140-unit body cell and 44 high with a 15-unit bottom
            // margin, so it sits below the description text.
            var button = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)Application.Current.Resources["BrandDarkBlue"],
                HeightRequest = 44,
                Margin = new Thickness(15, 0, 15, 15),
                Text = AppResources.AppVersionAvailableGoToAppStore,
                TextColor = Color.White
            };

            button.Clicked += Closebutton_Clicked;

            grid.Children.Add(button, 1, 2);

            return grid;
        }

        /// <summary>
        /// Does nothing when no command is bound; otherwise runs it with a null parameter.
        /// </summary>
        void Closebutton_Clicked(object sender, EventArgs e)
        {
            if (ButtonCommand == null)
                return;

            ButtonCommand.Execute(null);
        }

        BoxView CreateBoxView(Color backgroundColor)
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = backgroundColor
            };
        }

        /// <summary>
        /// Columns are 30 | * | 30 and rows are * | 60 | 140 | *. The two star rows split the
        /// leftover height equally, which centers the 200-unit card block. For a 600-high view,
        /// each star row gets 200. Zero spacing keeps the header and body cells flush.
        /// </summary>
        Grid CreateGrid()
        {
            // Create 3 X 4 grid
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(140, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;

            return grid;
        }

        Grid CreateGridContent()
        {
            var grid = CreateGrid();

            grid = AddBackground(grid);
            grid = AddHeaderContent(grid);
            grid = AddBodyContent(grid);
            grid = AddButton(grid);

            return grid;
        }
    }
}
