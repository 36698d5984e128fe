/*
 * Builds the snow status banner in code and keeps it in step with four bindable properties. A
 * change to ButtonCommand, IsGettingSnowStatus, SnowEmergencyStatusType or Title is copied into a
 * CLR property, and the notification from that property drives the bindings on the grid and its
 * children. The status type chooses several things through converters: the background colour, the
 * icon's image and whether it shows, and the margins of both labels. IsGettingSnowStatus switches
 * between the title and the checking text. A transparent button covering the whole banner passes
 * taps to ButtonCommand.
 */
using SnowParking.Converters;
using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    /// <summary>
    /// The snow status banner above the tab content: the status colour, its small icon and the
    /// title, or a checking text while the status is fetched. A tap anywhere runs ButtonCommand.
    /// Like SnowStatusFullScreenView, every child binds to this view itself.
    /// </summary>
    public class SnowStatusView : ContentViewBase
    {
        /// <summary>
        /// Each property-changed callback copies the bindable value into the matching CLR property,
        /// whose SetProperty raises the change notification that the children's bindings listen to.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(
                nameof(ButtonCommand),
                typeof(Command),
                typeof(SnowStatusView),
                default(Command),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusView)bindable).ButtonCommand = (Command)newValue);

        /// <summary>
        /// Defaults to false, so until it is set the title label shows and the checking label is
        /// hidden.
        /// </summary>
        public static readonly BindableProperty IsGettingSnowStatusProperty =
            BindableProperty.Create(
                nameof(IsGettingSnowStatus),
                typeof(bool),
                typeof(SnowStatusView),
                default(bool),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusView)bindable).IsGettingSnowStatus = (bool)newValue);

        /// <summary>
        /// NoEmergency is also the zero value the backing field starts with, so the bindable
        /// default and the CLR property agree before any change. Setting the default again raises
        /// no callback.
        /// </summary>
        public static readonly BindableProperty SnowEmergencyStatusTypeProperty =
            BindableProperty.Create(
                nameof(SnowEmergencyStatusType),
                typeof(SnowEmergencyStatusType),
                typeof(SnowStatusView),
                SnowEmergencyStatusType.NoEmergency,
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusView)bindable).SnowEmergencyStatusType = (SnowEmergencyStatusType)newValue);

        /// <summary>
        /// Null by default, which leaves the title label empty.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                nameof(Title),
                typeof(string),
                typeof(SnowStatusView),
                default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((SnowStatusView)bindable).Title = (string)newValue);

        private Command buttonCommand;
        private bool isGettingSnowStatus;
        private SnowEmergencyStatusType snowEmergencyStatusType;
        private string title;

        public SnowStatusView()
        {
            // The grid has no row or column definitions, so it has one cell. Every child overlaps
            // in that cell and is placed only by its own alignment and margin. Setting
            // BindingContext to this makes the paths below resolve against this view's properties,
            // not the page's.
            var grid = new Grid
            {
                BindingContext = this,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // The colour of the whole banner follows the status, through the converter.
            grid.SetBinding(
                VisualElement.BackgroundColorProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToBgColorConverter());

            // The 44-unit icon sits in the 60-unit left margin that the label converter leaves;
            // Unknown has no icon.
            var icon = new Image
            {
                BindingContext = this,
                HeightRequest = 44,
                WidthRequest = 44,
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };

            icon.SetBinding(
                Image.SourceProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToImageSourceConverter(true));

            icon.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToVisibilityConverter(true));

            // At most two lines; a longer title is cut off with an ellipsis. Reading TextDarkGray
            // through Application.Current needs the app object, with that key in its resources, to
            // exist before this view is built.
            var titleLabel = new Label
            {
                BindingContext = this,
                FontAttributes = FontAttributes.Bold,
                FontSize = FontHelper.DeviceFontSizeSmall,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            titleLabel.SetBinding(
                Label.TextProperty,
                nameof(this.Title));

            // Both labels use the same margin converter, so for a given status the title and the
            // checking text start at the same place.
            titleLabel.SetBinding(
                View.MarginProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToLabelMarginConverter());

            // Reversed, so the title hides exactly while the checking label shows. One of the two
            // labels is visible at any time.
            titleLabel.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.IsGettingSnowStatus),
                converter: new ReverseBooleanConverter());

            // Takes the title's place while the status is fetched.
            var checkingLabel = new Label
            {
                BindingContext = this,
                Text = AppResources.CheckingForUpdates,
                FontSize = FontHelper.DeviceFontSizeSmall,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextDarkGray"]
            };

            checkingLabel.SetBinding(
                View.MarginProperty,
                nameof(this.SnowEmergencyStatusType),
                converter: new SnowStatusViewStatusToLabelMarginConverter());

            checkingLabel.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.IsGettingSnowStatus));

            // The chevron has no bindings, so it stays dark gray at the right edge, 15 units in,
            // whatever the status.
            var chevron = new Chevron
            {
                ChevronType = ChevronType.DarkGray,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0)
            };

            // Added last so it lies over the whole banner and takes every tap.
            var button = new Button
            {
                BindingContext = this,
                StyleId = "snowStatusButton",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // While ButtonCommand is null a tap has no effect. When the command's CanExecute is
            // false, Forms disables the button and the banner stops reacting.
            button.SetBinding(
                Button.CommandProperty,
                nameof(this.ButtonCommand));

            // Children added later are drawn above earlier ones in the shared cell, so the labels
            // and chevron sit over the icon and under the button.
            grid.Children.Add(icon);
            grid.Children.Add(titleLabel);
            grid.Children.Add(checkingLabel);
            grid.Children.Add(chevron);
            grid.Children.Add(button);

            this.Content = grid;
        }

        public Command ButtonCommand
        {
            get { return this.buttonCommand; }
            set { this.SetProperty(ref this.buttonCommand, value); }
        }

        public bool IsGettingSnowStatus
        {
            get { return this.isGettingSnowStatus; }
            // Switches which of the two labels is shown.
            set { this.SetProperty(ref this.isGettingSnowStatus, value); }
        }

        /// <summary>
        /// Feeds five bindings: the background, the icon's source and visibility, and the margins
        /// of both labels.
        /// </summary>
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
    }
}
