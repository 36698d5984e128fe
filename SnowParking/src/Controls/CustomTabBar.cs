/*
 * Builds a bottom tab bar with Home, Map and Settings tabs laid out in a five-column grid: a
 * separator row, an icon row and a label row. A transparent button over each tab's icon and label
 * sets CurrentTab when tapped. CurrentTab stores the selection and, when the value differs,
 * publishes a change-tab message through a messaging service that is resolved once and cached for
 * all instances. Each icon and label binds to CurrentTab on the control itself, with a converter
 * that knows its own tab, so it restyles whenever the selection changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SnowParking.Converters;
using SnowParking.Models;
using SnowParking.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    // Custom TabBar control that implements INotifyPropertyChanged for binding support
    public class CustomTabBar : ContentViewBase, INotifyPropertyChanged
    {
        // Constants for tab bar dimensions
        public const int TabBarDefaultHeight = 49;
        /// <summary>
        /// Used as the icon row height, and the label row is one unit taller.
        /// </summary>
        public const int TabBarIconHeight = 24;
        /// <summary>
        /// Serves both as the column spacing and as the height of the top row that holds the
        /// separator.
        /// </summary>
        public const int TabBarItemSpacing = 10;

        // Backing field for CurrentTab property
        private TabType currentTab;

        // Static cached messaging service
        private static IMessagePubSubService _messagePubSubService;

        /// <summary>
        /// CreateGrid must run first because AddSeparator reads the grid's column count to size its
        /// span.
        /// </summary>
        public CustomTabBar()
        {
            // Create and configure the layout grid
            var grid = CreateGrid();

            // Add separator above tab bar
            AddSeparator(grid);

            // Add icons and labels for each tab
            AddIconsAndLabels(grid);

            // Set initial tab to Home
            CurrentTab = TabType.Home;

            Content = grid;
        }

        // Property to track and set current tab
        public TabType CurrentTab
        {
            get => currentTab;
            set
            {
                // Compares before SetProperty because the field is passed by ref and may already
                // hold the new value afterwards.
                var changed = currentTab != value;
                SetProperty(ref currentTab, value);

                // Notify subscribers if tab has changed
                if (changed)
                    MessagePubSubService.SendChangeTabMessage(currentTab);
            }
        }

        // Static property to get the message service with lazy loading
        public static IMessagePubSubService MessagePubSubService
        {
            get
            {
                // The static field is shared by every tab bar, so the container is queried only
                // until a non-null service is returned.
                if (_messagePubSubService == null)
                    _messagePubSubService = (IMessagePubSubService)App.AppContainer.GetService(typeof(IMessagePubSubService));
                return _messagePubSubService;
            }
        }

        // Gets the tab bar height
        public static int TabBarHeight => TabBarDefaultHeight;

        // Adds images and labels for each tab to the grid
        private void AddIconsAndLabels(Grid grid)
        {
            // Define list of tab types
            var tabs = new List<TabType>
            {
                TabType.Home,
                TabType.Map,
                TabType.Settings,
            };

            // Starts at 1 because column 0 is the 15-unit left margin. The three tabs fill columns
            // 1 to 3, and column 4 is the right margin. A fourth tab would also need its own
            // column definition in CreateGrid.
            int columnIndex = 1;
            foreach (var tab in tabs)
            {
                var icon = CreateIcon(tab);
                var label = CreateLabel(tab);
                var button = CreateButton(tab);
                
                grid.Children.Add(icon, columnIndex, 1);
                grid.Children.Add(label, columnIndex, 2);
                // The button is added after the icon and label so it sits above them. It spans
                // rows 1 and 2, so a tap anywhere on the icon or label reaches its command.
                grid.Children.Add(button, columnIndex, 1);
                Grid.SetRowSpan(button, 2);
                columnIndex++;
            }
        }

        private void AddSeparator(Grid grid)
        {
            var separator = new Separator
            {
                IsHorizontal = true,
            };
            grid.Children.Add(separator, 0, 0);
            // Spans all five columns, so the separator crosses the whole bar in the 10-unit top
            // row.
            Grid.SetColumnSpan(separator, grid.ColumnDefinitions.Count);
        }

        private Button CreateButton(TabType tabType)
        {
            var button = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Command = new Command(() => CurrentTab = tabType),
            };
            return button;
        }
        
        // Creates an image control for a given tab type
        private Image CreateIcon(TabType tabType)
        {
            var image = new Image
            {
                BindingContext = this,
                HeightRequest = TabBarIconHeight,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
            };
            // The converter receives the tab this icon represents and gets CurrentTab as its
            // input, so it can choose a selected or unselected image.
            image.SetBinding(Image.SourceProperty, new Binding { Path = nameof(CurrentTab), Mode = BindingMode.Default, Converter = new TabTypeToImageSourceConverter(tabType) });
            return image;
        }
        
        // Creates the layout grid for the tab control
        private Grid CreateGrid()
        {
            // The side margins are fixed and the three tab columns share the rest equally. For a
            // width of 360, each tab column gets (360 - 30 - 4 × 10) / 3 ≈ 96.7, after the margins
            // and the four 10-unit gaps between the five columns.
            return new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = 0,
                Margin = 0,
                HeightRequest = TabBarHeight,
                ColumnSpacing = TabBarItemSpacing,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(TabBarItemSpacing, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(TabBarIconHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(TabBarIconHeight + 1, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                },
            };

        }
        
        // Creates a label for a given tab type
        private Label CreateLabel(TabType tabType)
        {
            // Both keys must exist in the application resources with these OnPlatform types, or
            // the lookup or the cast throws. The value for the running platform is used when it is
            // assigned below.
            var fontSizeTabLabel = (OnPlatform<double>)Application.Current.Resources["FontSizeTabLabel"];
            var marginTabLabel = (OnPlatform<Thickness>)Application.Current.Resources["MarginTabLabel"];

            var label = new Label
            {
                BindingContext = this,
                Text = tabType.ToString(),
                Margin = marginTabLabel,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = fontSizeTabLabel,
            };
            // The text colour follows the same per-tab pattern as the icon source.
            label.SetBinding(Label.TextColorProperty, new Binding { Path = nameof(CurrentTab), Mode = BindingMode.Default, Converter = new TabTypeToColorConverter(tabType) });
            return label;
        }

        // BindableProperty that tracks CurrentTab changes
        public static readonly BindableProperty CurrentTabProperty = BindableProperty.Create(
            "CurrentTab",
            typeof(TabType),
            typeof(CustomTabBar),
            TabType.Home,
            defaultBindingMode: BindingMode.TwoWay, 
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (CustomTabBar)bindable;
                // Copies a bound value into the CLR property, which sends the change-tab message.
                // Setting CurrentTab directly does not write back to this bindable property.
                control.CurrentTab = (TabType)newValue;
            });
    }
}
