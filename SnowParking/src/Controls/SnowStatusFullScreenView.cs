/*
 * Builds a full-screen snow-status panel entirely in code: a close button on top, then a stack
 * with a status icon, date, title, description, an optional action button and a social-media
 * block. Each bindable property's change callback copies the incoming value into a matching CLR
 * property, whose setter stores it in a private field through the base class's SetProperty. Every
 * child element uses this view as its BindingContext and binds to those CLR properties by name. As
 * a result, one status value drives the background colour, the icon image and which parts are
 * visible. The constructor builds the outer grid and calls CreateStack, which in turn calls
 * CreateSocialGrid, so the whole tree exists once construction ends.
 */
using System;
using Esri.ArcGISRuntime.Geometry;
using SnowParking.Converters;
using SnowParking.Extensions;
using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    /// <summary>
    /// The base class supplies the SetProperty used by every setter below.
    /// </summary>
    public class SnowStatusFullScreenView : ContentViewBase
    {
        /// <summary>
        /// The callback is the only route from the bindable value to the backing field. Assigning
        /// the CLR property directly updates the field but leaves the value stored in the
        /// BindableProperty unchanged.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(
                nameof(ButtonCommand),
                typeof(Command),
                typeof(SnowStatusFullScreenView),
                default(Command),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).ButtonCommand = (Command)newValue);

        /// <summary>
        /// Read by the main button's Text binding in CreateStack.
        /// </summary>
        public static readonly BindableProperty ButtonTextProperty =
            BindableProperty.Create(
                nameof(ButtonText),
                typeof(string),
                typeof(SnowStatusFullScreenView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).ButtonText = (string)newValue);

        /// <summary>
        /// Doubles as the main button's command parameter and as the input to its visibility
        /// converter.
        /// </summary>
        public static readonly BindableProperty ButtonUrlProperty =
            BindableProperty.Create(
                nameof(ButtonUrl),
                typeof(string),
                typeof(SnowStatusFullScreenView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).ButtonUrl = (string)newValue);

        /// <summary>
        /// Bound only to the close button in the constructor. The view runs no command of its own,
        /// so closing relies on whatever command the host supplies.
        /// </summary>
        public static readonly BindableProperty CloseButtonCommandProperty =
            BindableProperty.Create(
                nameof(CloseButtonCommand),
                typeof(Command),
                typeof(SnowStatusFullScreenView),
                default(Command),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).CloseButtonCommand = (Command)newValue);

        /// <summary>
        /// Shown by the description label; the placeholder text set in CreateStack is replaced once
        /// the binding takes effect.
        /// </summary>
        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(
                nameof(Description),
                typeof(string),
                typeof(SnowStatusFullScreenView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).Description = (string)newValue);

        /// <summary>
        /// Already a string here, so any date formatting must happen before the value is bound; the
        /// label shows it as given.
        /// </summary>
        public static readonly BindableProperty FullScreenDateTimeProperty =
            BindableProperty.Create(
                nameof(FullScreenDateTime),
                typeof(string),
                typeof(SnowStatusFullScreenView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).FullScreenDateTime = (string)newValue);

        /// <summary>
        /// Unlike the others, this property has a non-null default. The change callback runs only
        /// when a value differs from the current one, so the backing field gets a value only after
        /// the first differing assignment.
        /// </summary>
        public static readonly BindableProperty SnowEmergencyStatusTypeProperty =
            BindableProperty.Create(
                nameof(SnowEmergencyStatusType),
                typeof(SnowEmergencyStatusType),
                typeof(SnowStatusFullScreenView),
                SnowEmergencyStatusType.NoEmergency,
                propertyChanged: (bindable, oldValue, newValue) => 
                {
                    ((SnowStatusFullScreenView)bindable).SnowEmergencyStatusType = (SnowEmergencyStatusType)newValue;
                });

        /// <summary>
        /// Shown in bold by the title label in CreateStack.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                nameof(Title),
                typeof(string),
                typeof(SnowStatusFullScreenView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusFullScreenView)bindable).Title = (string)newValue);

        /// <summary>
        /// Backing fields, written by the CLR setters and read by the element bindings set up
        /// below.
        /// </summary>
        private Command buttonCommand;
        private string buttonText;
        private string buttonUrl;
        private Command closeButtonCommand;
        private string description;
        private string fullScreenDateTime;
        private SnowEmergencyStatusType snowEmergencyStatusType;
        public string title;

        /// <summary>
        /// Builds the outer layout: row 0 sizes to the close button, and row 1 takes all remaining
        /// height for the content stack.
        /// </summary>
        public SnowStatusFullScreenView()
        {
            // The width is pinned to App.ScreenWidth, while the fill options let the height expand
            // to the parent.
            var grid = new Grid {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                WidthRequest = App.ScreenWidth,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                }
            };

            // The background colour follows the status through a converter, so changing
            // SnowEmergencyStatusType recolours the whole panel without code here.
            grid.SetBinding(
                VisualElement.BackgroundColorProperty, 
                nameof(this.SnowEmergencyStatusType), 
                converter: new SnowStatusViewStatusToBgColorConverter());

            // EndAndExpand with Start places the icon-only close button at the top-right of row 0.
            var closeButton = new Button {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Start,
                ImageSource = "IconCloseX.png",
                BackgroundColor = Color.Transparent,
                Margin = 0
            };

            closeButton.SetBinding(
                Button.CommandProperty,
                nameof(this.CloseButtonCommand));

            // CreateStack also builds the social grid, so the full subtree is ready before it is
            // placed.
            var stackLayout = this.CreateStack();

            // Grid.Children.Add takes the column first, then the row: the button goes to column 0,
            // row 0, and the stack to column 0, row 1.
            grid.Children.Add(closeButton, 0, 0);
            grid.Children.Add(stackLayout, 0, 1);

            // Assigning Content last attaches the finished tree in one step.
            this.Content = grid;
        }

        /// <summary>
        /// Shared by the main button and both social buttons, so a single command handles all
        /// three. Each caller tells them apart by the CommandParameter it passes.
        /// </summary>
        public Command ButtonCommand
        {
            get { return this.buttonCommand; }
            set { this.SetProperty(ref this.buttonCommand, value); }
        }

        public string ButtonText
        {
            get { return this.buttonText; }
            set { this.SetProperty(ref this.buttonText, value); }
        }

        public string ButtonUrl
        {
            get { return this.buttonUrl; }
            set { this.SetProperty(ref this.buttonUrl, value); }
        }

        public Command CloseButtonCommand
        {
            get { return this.closeButtonCommand; }
            set { this.SetProperty(ref this.closeButtonCommand, value); }
        }

        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value); }
        }

        public string FullScreenDateTime
        {
            get { return this.fullScreenDateTime; }
            set { this.SetProperty(ref this.fullScreenDateTime, value); }
        }

        public SnowEmergencyStatusType SnowEmergencyStatusType
        {
            get { return this.snowEmergencyStatusType; }
            set { this.SetProperty(ref this.snowEmergencyStatusType, value); }
        }

        public string Title
        {
            get { return this.title; }
            set { this.SetProperty(ref this.title, value); }
        }

        /// <summary>
        /// Builds the social block. A full-width message sits on top, then two icon-and-caption
        /// pairs, each under an invisible tappable button.
        /// </summary>
        private Grid CreateSocialGrid()
        {
            // The columns are star, auto, 30, auto, star. The two star columns split the spare
            // width equally, which centres the two auto icon columns with a fixed 30-unit gap
            // between them.
            var grid = new Grid {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 15),
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        // Rows: the message (auto), a 10-unit spacer, a 44-unit icon row and a
                        // 44-unit caption row.
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(30, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(44, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(44, GridUnitType.Absolute)
                    }
                }
            };

            // The whole block's visibility follows the status. It passes false to the same
            // converter type the status icon in CreateStack uses with true.
            grid.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToVisibilityConverter(false));

            // The text is a fixed resource string with no binding, so it does not change with the
            // status. Looking up "TextDarkGray" in the application resources throws if the key is
            // missing.
            var label = new Label {
                BindingContext = this,
                Text = AppResources.SnowStatusViewDefaultUnknownStatusSocialText,
                FontSize = FontHelper.DeviceFontSizeMedium,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            var iconFB = new Image {
                Source = "IconSocialFacebook.png"
            };

            var labelFB = new Label {
                Text = AppResources.HomeViewSubtitleFacebook,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["HomeViewSocialMediaTitleLabel"]
            };

            var iconTwitter = new Image {
                Source = "IconSocialTwitter.png"
            };

            var labelTwitter = new Label {
                Text = AppResources.HomeViewSubtitleTwitter,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["HomeViewSocialMediaTitleLabel"]
            };

            // The parameter is fixed to the Facebook contact URL from UrlHelper, while the command
            // comes from ButtonCommand.
            var buttonFB = new Button {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                CommandParameter = UrlHelper.ContactUsFacebook
            };

            buttonFB.SetBinding(
                Button.CommandProperty,
                nameof(this.ButtonCommand));

            // Same as the Facebook button, but its fixed parameter is the Twitter contact URL.
            var buttonTwitter = new Button {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                CommandParameter = UrlHelper.ContactUsTwitter
            };

            buttonTwitter.SetBinding(
                Button.CommandProperty,
                nameof(this.ButtonCommand));

            // The message spans all five columns so it can wrap across the full width.
            grid.Children.Add(label, 0, 0);
            Grid.SetColumnSpan(label, 5);

            // The icon goes in column 1, row 2, and its caption in row 3.
            grid.Children.Add(iconFB, 1, 2);
            grid.Children.Add(labelFB, 1, 3);
            // The transparent button is added after the icon and caption, so it is drawn above
            // them. Spanning rows 2 and 3 makes the whole pair one tap target.
            grid.Children.Add(buttonFB, 1, 2);
            Grid.SetRowSpan(buttonFB, 2);

            // The Twitter pair mirrors the Facebook layout in column 3.
            grid.Children.Add(iconTwitter, 3, 2);
            grid.Children.Add(labelTwitter, 3, 3);
            grid.Children.Add(buttonTwitter, 3, 2);
            Grid.SetRowSpan(buttonTwitter, 2);

            return grid;
        }

        /// <summary>
        /// Builds the vertical content column. The order of the Children list below sets the
        /// top-to-bottom order of the icon, date, title, description, button and social grid.
        /// </summary>
        private StackLayout CreateStack()
        {
            // The icon height scales with the screen: for example, a screen height of 880 gives
            // 880 / 11 = 80.
            var iconHeight = App.ScreenHeight / 11d;

            // The hard-coded Source is only an initial value; the binding below replaces it with
            // the converter's output for the current status.
            var icon = new Image {
                BindingContext = this,
                VerticalOptions = LayoutOptions.Fill,
                Source = "IconSnowEmergency.png",
                HeightRequest = iconHeight,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 15)
            };

            icon.SetBinding(
                Image.SourceProperty, 
                nameof(this.SnowEmergencyStatusType), 
                converter: new SnowStatusViewStatusToImageSourceConverter(false));

            // The icon's visibility also depends on the status, so some statuses can show the
            // panel without an icon.
            icon.SetBinding(
                VisualElement.IsVisibleProperty, 
                nameof(this.SnowEmergencyStatusType), 
                converter: new SnowStatusViewStatusToVisibilityConverter(true));

            // The placeholder Text stays visible only until the binding to FullScreenDateTime
            // takes effect.
            var dateTime = new Label {
                BindingContext = this,
                FontSize = FontHelper.DeviceFontSizeMicro,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Text = "DateTime String Here",
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            dateTime.SetBinding(
                Label.TextProperty, 
                nameof(this.FullScreenDateTime));

            var descriptionLabel = new Label {
                BindingContext = this,
                Text = "Description String Here",
                FontSize = FontHelper.DeviceFontSizeMedium,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            descriptionLabel.SetBinding(
                Label.TextProperty, 
                nameof(this.Description));

            var titleLabel = new Label {
                BindingContext = this,
                Text = "Title String Here",
                FontAttributes = FontAttributes.Bold,
                FontSize = FontHelper.DeviceFontSizeMedium,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            titleLabel.SetBinding(
                Label.TextProperty, 
                nameof(this.Title));

            // The button has no text, command or parameter of its own; all four come from the
            // bindings below.
            var button = new Button {
                BindingContext = this,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 15, 0, 15),
                BackgroundColor = Color.White,
                BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["BorderGray"],
                BorderWidth = 1,
            };

            button.SetBinding(
                Button.CommandProperty,
                nameof(this.ButtonCommand));

            // The URL is passed to ButtonCommand as its parameter, so running the command receives
            // the current ButtonUrl.
            button.SetBinding(
                Button.CommandParameterProperty,
                nameof(this.ButtonUrl));

            // Visibility is driven by ButtonUrl through StringHasValueConverter, not by
            // ButtonText. A button with text but no URL is therefore governed by the URL.
            button.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.ButtonUrl),
                converter: new StringHasValueConverter());

            button.SetBinding(
                Button.TextProperty,
                nameof(this.ButtonText));

            // The social grid is created here so it can go last in the stack.
            var socialGrid = this.CreateSocialGrid();

            // The 30-unit side margins inset every child, including the social grid, from the
            // screen edges.
            var stack = new StackLayout {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(30, 0, 30, 0),
                Children =
                {
                    icon,
                    dateTime,
                    titleLabel,
                    descriptionLabel,
                    button,
                    socialGrid
                }
            };

            return stack;
        }
    }
}
