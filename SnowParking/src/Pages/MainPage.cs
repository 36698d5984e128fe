/*
 * Builds the page's whole layout once a page model is attached: injected views, plus two overlay
 * views built here, are bound to MainPageModel properties and commands and stacked into a six-row
 * grid. The grid is built only the first time BindingContext turns non-null while Content is still
 * empty, so later context changes neither rebuild nor rebind it. The three tab views share one row
 * and are shown or hidden through converters fed by CurrentTab. Page appearing and disappearing
 * events are passed on to the page model's commands.
 */
using SnowParking.Controls;
using SnowParking.PageModels;
using SnowParking.Views;
using Xamarin.Forms;

namespace SnowParking.Pages
{
    public class MainPage : ContentPage
    {
        /// <summary>
        /// Built inside CreateGrid rather than passed to the constructor, as is _overlayView;
        /// _mainGrid holds the built layout.
        /// </summary>
        AppVersionAvailableView _appVersionAvailableView;
        HomeView _homeView;
        Grid _mainGrid;
        MapView _mapView;
        CustomNavBar _navBar;
        OverlayView _overlayView;
        SettingsView _settingsView;
        SnowStatusFullScreenView _snowStatusFullScreenView;
        SnowStatusView _snowStatusView;
        CustomTabBar _tabBar;

        /// <summary>
        /// Only stores the views; all bindings wait until a BindingContext exists, since CreateGrid
        /// reads it for every view.
        /// </summary>
        public MainPage(
            HomeView homeView,
            MapView mapView,
            CustomNavBar navBar,
            SettingsView settingsView,
            SnowStatusFullScreenView snowStatusFullScreenView,
            SnowStatusView snowStatusView,
            CustomTabBar tabBar)
        {
            _homeView = homeView;
            _mapView = mapView;
            _navBar = navBar;
            _settingsView = settingsView;
            _snowStatusFullScreenView = snowStatusFullScreenView;
            _snowStatusView = snowStatusView;
            _tabBar = tabBar;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Content being null makes the build run once; a null BindingContext is skipped.
            // CreateGrid casts BindingContext to MainPageModel, so any other type throws
            // InvalidCastException.
            if (Content is null && BindingContext is not null)
            {
                _mainGrid = CreateGrid();
                Content = _mainGrid;
            }
        }

        private Grid CreateGrid()
        {
            // Rows: 0 top safe area, 1 nav bar, 2 snow status bar at 60, 3 tab content taking the
            // rest, 4 tab bar, 5 bottom safe area. For example, an 800-tall page with 44 top, 34
            // bottom, a 50 nav bar and a 60 tab bar leaves 800-44-50-60-60-34 = 552 for row 3.
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.SafeAreaTop, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.SafeAreaBottom, GridUnitType.Absolute) });

            var safeAreaTopBackgroundCoverView = new BoxView
            {
                BindingContext = BindingContext,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The top safe-area color depends on both the current tab and the emergency status;
            // the converter receives the values in this order: CurrentTab, EmergencyStatus.
            var multiBinding = new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(MainPageModel.CurrentTab)),
                    new Binding(nameof(MainPageModel.EmergencyStatus))
                },
                Converter = new Converters.SafeAreaTopTabAndStatusToBgColorConverter()
            };

            safeAreaTopBackgroundCoverView.SetBinding(BoxView.BackgroundColorProperty, multiBinding);

            _navBar.BindingContext = BindingContext;
            _navBar.SetBinding(IsVisibleProperty, nameof(MainPageModel.CurrentTab), converter: new Converters.NavBarIsVisibleConverter());

            // Starts disabled and hidden; IsEnabled and IsVisible are both bound to
            // IsVisibleOverlay, so the full-page overlay only takes input while it is shown.
            _overlayView = new OverlayView
            {
                IsEnabled = false,
                IsVisible = false,
                BindingContext = BindingContext
            };
            _overlayView.SetBinding(OverlayView.DescriptionProperty, nameof(MainPageModel.PushNotificationDescription));
            _overlayView.SetBinding(OverlayView.TitleProperty, nameof(MainPageModel.PushNotificationTitle));
            _overlayView.SetBinding(IsEnabledProperty, nameof(MainPageModel.IsVisibleOverlay));
            _overlayView.SetBinding(IsVisibleProperty, nameof(MainPageModel.IsVisibleOverlay));
            _overlayView.SetBinding(OverlayView.CloseCommandProperty, nameof(MainPageModel.HideOverlayCommand));

            _appVersionAvailableView = new()
            {
                IsEnabled = false,
                IsVisible = false,
                BindingContext = BindingContext,
            };
            _appVersionAvailableView.SetBinding(AppVersionAvailableView.DescriptionProperty, nameof(MainPageModel.AppVersionLatestAvailable));
            _appVersionAvailableView.SetBinding(IsEnabledProperty, nameof(MainPageModel.IsAppVersionAvailable));
            _appVersionAvailableView.SetBinding(IsVisibleProperty, nameof(MainPageModel.IsAppVersionAvailable));
            _appVersionAvailableView.SetBinding(AppVersionAvailableView.ButtonCommandProperty, nameof(MainPageModel.GoToAppStoreCommand));

            // Each tab view is set hidden first so it stays out of sight until its converter,
            // built with the one TabType it matches, reports a match.
            _mapView.BindingContext = ((MainPageModel)BindingContext).MapViewModel;
            _mapView.IsVisible = false;
            _mapView.SetBinding(IsVisibleProperty, nameof(MainPageModel.CurrentTab), converter: new Converters.TabTypeToIsVisibleConverter(Models.TabType.Map));

            _homeView.BindingContext = ((MainPageModel)BindingContext).HomeViewModel;
            _homeView.IsVisible = false;
            _homeView.SetBinding(IsVisibleProperty, nameof(MainPageModel.CurrentTab), converter: new Converters.TabTypeToIsVisibleConverter(Models.TabType.Home));

            _settingsView.BindingContext = ((MainPageModel)BindingContext).SettingsViewModel;
            _settingsView.IsVisible = false;
            _settingsView.SetBinding(IsVisibleProperty, nameof(MainPageModel.CurrentTab), converter: new Converters.TabTypeToIsVisibleConverter(Models.TabType.Settings));

            _snowStatusView.BindingContext = BindingContext;
            _snowStatusView.SetBinding(SnowStatusView.ButtonCommandProperty, nameof(MainPageModel.ShowFullScreenSnowStatusCommand));
            _snowStatusView.SetBinding(SnowStatusView.IsGettingSnowStatusProperty, nameof(MainPageModel.IsGettingSnowStatus));
            // OneWay: the status flows from the model into the view and is never written back.
            _snowStatusView.SetBinding(SnowStatusView.SnowEmergencyStatusTypeProperty, nameof(MainPageModel.EmergencyStatus), mode: BindingMode.OneWay);
            _snowStatusView.SetBinding(SnowStatusView.TitleProperty, nameof(MainPageModel.SnowStatusViewTitle));

            _snowStatusFullScreenView.BindingContext = BindingContext;
            // Hidden and disabled until IsSnowStatusFullScreen turns both on through the bindings
            // below.
            _snowStatusFullScreenView.IsVisible = _snowStatusFullScreenView.IsEnabled = false;
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.ButtonCommandProperty, nameof(MainPageModel.GoToUrlCommand));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.ButtonTextProperty, nameof(MainPageModel.FullScreenButtonText));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.ButtonUrlProperty, nameof(MainPageModel.FullScreenButtonUrl));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.CloseButtonCommandProperty, nameof(MainPageModel.HideFullScreenSnowStatusCommand));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.DescriptionProperty, nameof(MainPageModel.FullScreenDescription));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.FullScreenDateTimeProperty, nameof(MainPageModel.FullScreenDateTimeFormatted));
            _snowStatusFullScreenView.SetBinding(IsEnabledProperty, nameof(MainPageModel.IsSnowStatusFullScreen));
            _snowStatusFullScreenView.SetBinding(IsVisibleProperty, nameof(MainPageModel.IsSnowStatusFullScreen));
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.SnowEmergencyStatusTypeProperty, nameof(MainPageModel.EmergencyStatus), mode: BindingMode.OneWay);
            _snowStatusFullScreenView.SetBinding(SnowStatusFullScreenView.TitleProperty, nameof(MainPageModel.FullScreenTitle));

            _tabBar.BindingContext = BindingContext;
            // TwoWay, so a tab picked on the tab bar writes CurrentTab back to the model, which
            // then drives the nav bar, the tab views and the top safe-area color.
            _tabBar.SetBinding(CustomTabBar.CurrentTabProperty, nameof(MainPageModel.CurrentTab), mode: BindingMode.TwoWay);

            // Arguments are view, column, row. Children added later are drawn above earlier ones,
            // so the overlay and then the app-version view, added last, cover everything else.
            grid.Children.Add(safeAreaTopBackgroundCoverView, 0, 0);
            grid.Children.Add(_navBar, 0, 1);
            grid.Children.Add(_mapView, 0, 3);
            grid.Children.Add(_homeView, 0, 3);
            grid.Children.Add(_settingsView, 0, 3);
            grid.Children.Add(_snowStatusView, 0, 2);
            // Starts at row 2 and spans two rows, covering the snow status bar and the tab content
            // but not the nav bar or tab bar.
            grid.Children.Add(_snowStatusFullScreenView, 0, 2);
            Grid.SetRowSpan(_snowStatusFullScreenView, 2);
            grid.Children.Add(_tabBar, 0, 4);
            grid.Children.Add(_overlayView, 0, 0);
            // Spanning RowDefinitions.Count (six) rows makes the overlay cover the whole page,
            // safe areas included; the app-version view below does the same and sits on top of it.
            Grid.SetRowSpan(_overlayView, grid.RowDefinitions.Count);
            grid.Children.Add(_appVersionAvailableView, 0, 0);
            Grid.SetRowSpan(_appVersionAvailableView, grid.RowDefinitions.Count);

            return grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The page can appear before a page model is set; without this guard the cast below
            // would dereference null.
            if (BindingContext is null)
                return;

            ((MainPageModel)BindingContext).OnAppearingCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Same guard as in OnAppearing, so the disappearing command runs only when a page
            // model is attached.
            if (BindingContext is null)
                return;

            ((MainPageModel)BindingContext).OnDisappearingCommand.Execute(null);
        }
    }
}
