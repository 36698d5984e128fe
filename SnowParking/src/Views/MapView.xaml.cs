/*
 * Shows a map page with a tiled basemap and one of three half-transparent day overlays, chosen by
 * a segment control that stays in step with the bound MapViewModel. The map is built on the main
 * thread without blocking the constructor. Once the map view reports its location display,
 * permission is checked, taps are hooked up and the device position starts. Segment changes from
 * the control or the view model all end in SetVisibleParkingLayer, which swaps the single
 * operational layer. A geocode result from the view model is drawn as a pin and zoomed to, a tap
 * on that pin shows a reverse-geocoded address, and the location source stops when the app sleeps.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Xamarin.Forms;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using System.Reflection;
using System.IO;
using System.Linq;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Esri.ArcGISRuntime.Data;
using Xamarin.Essentials;
using SnowParking.Models;
using SnowParking.Services;
using SnowParking.ViewModels;
using SnowParking.Helpers;
using Map = Esri.ArcGISRuntime.Mapping.Map;

namespace SnowParking.Views
{
    public partial class MapView : ViewBase
    {
        /// <summary>
        /// Set once the view model and segment handlers are wired, so later binding-context changes
        /// never subscribe them twice.
        /// </summary>
        private bool isViewInitialized = false;
        /// <summary>
        /// True only after InitializeLocationDisplayWhenReady finished with permission granted and
        /// no error; together with _map it stops InitializeBaseMapLayersAndLocation from building
        /// again.
        /// </summary>
        private bool isMapInitialized = false;
        /// <summary>
        /// Set by every SetVisibleParkingLayer call and cleared on disappearing; a CurrentSegment
        /// change coming from the view model is applied only while it is true.
        /// </summary>
        private bool hasBeenViewed = false;
        /// <summary>
        /// The three day overlays are built once per map; dayLayer holds whichever one is in _map's
        /// operational layers, or null when none is.
        /// </summary>
        ArcGISTiledLayer Day1;
        ArcGISTiledLayer Day2;
        ArcGISTiledLayer Day3;
        ArcGISTiledLayer dayLayer;
        Envelope initialLocation;
        Map _map;

        private IMapService _mapService;
        private IMessagePubSubService _messagePubSubService;

        /// <summary>
        /// The map build is started here, but the view model handlers are attached later, in
        /// OnBindingContextChanged, when a MapViewModel arrives.
        /// </summary>
        public MapView(IMapService mapService, IMessagePubSubService messagePubSubService)
        {
            _mapService = mapService;
            _messagePubSubService = messagePubSubService;
            InitializeComponent();
            InitializeBaseMapLayersAndLocation();
            SubscribeToAppLifeCycleMessages();
        }

        protected override void OnAppearing()
        {
            var vm = (MapViewModel)BindingContext;
            segmentControl.SelectedSegment = vm.CurrentSegment;

            // Covers a build that failed and cleared _map; while a build is still pending, _map is
            // already set, so the call returns at once.
            if (MyMapView.Map == null)
            {
                InitializeBaseMapLayersAndLocation();
            }
            else
            {
                // With a map present, only the overlay is refreshed, which also sets hasBeenViewed
                // again.
                SetVisibleParkingLayer(vm.CurrentSegment);
            }
        }

        protected override void OnDisappearing()
        {
            // From now until the next SetVisibleParkingLayer, Vm_PropertyChanged ignores
            // CurrentSegment changes; OnAppearing reads the segment fresh instead.
            hasBeenViewed = false;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Wiring runs for the first non-null context only; a context that later replaces it is
            // never subscribed.
            if (BindingContext == null || isViewInitialized)
            {
                // Do nothing when the bindings are released.
                return;
            }

            var vm = (MapViewModel)BindingContext;
            vm.PropertyChanged += Vm_PropertyChanged;
            segmentControl.SelectedSegmentChanged += SegmentControl_SelectedSegmentChanged;
            OnPropertyChanged(nameof(MapViewModel.CurrentSegment));

            isViewInitialized = true;
        }

        /// <summary>
        /// Returns false while no position is known; otherwise asks the map service whether the
        /// projected map location lies in its area.
        /// </summary>
        private bool GetIsUserInZalreren()
        {
            if (MyMapView?.LocationDisplay?.Location?.Position == null) return false;
            var userPoint = MyMapView.LocationDisplay.MapLocation;
            var isUserInZalreren = _mapService.IsGeometryInZalreren(userPoint);
            return isUserInZalreren;
        }

        private void InitializeBaseMapLayersAndLocation()
        {
            if (isMapInitialized || _map != null) return;
            // This is not awaited, so the constructor and OnAppearing return before the map
            // exists. _map is set before the first await, so a second call while the first is
            // still pending builds no second map; a failed build clears it for the next call.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // Overlay URLs come from the first three ItemURLs entries, so index 0, 1 and 2
                    // match segments 0, 1 and 2; opacity 0.5 lets the basemap show through.
                    ArcGISTiledLayer imageryTiledLayer =
                     new ArcGISTiledLayer(new Uri("https://tiles.arcgis.com/tiles/afSMGVsC7QlRK1kZ/arcgis/rest/services/msvcBaseMapW_2017DEC/MapServer"));
                    Basemap myBasemap = new Basemap(imageryTiledLayer);
                    _map = new Map();
                    _map.Basemap = myBasemap;

                    Day1 = new ArcGISTiledLayer(new Uri(_mapService.ItemURLs[0]));
                    Day1.Opacity = 0.5;
                    Day2 = new ArcGISTiledLayer(new Uri(_mapService.ItemURLs[1]));
                    Day2.Opacity = 0.5;
                    Day3 = new ArcGISTiledLayer(new Uri(_mapService.ItemURLs[2]));
                    Day3.Opacity = 0.5;

                    initialLocation = _mapService.InitialLocationEnvelope;

                    _map.InitialViewpoint = new Viewpoint(initialLocation);

                    // The code after this await stays on the main thread, where the MyMapView.Map
                    // assignment, the layer switch and the event subscription must run.
                    await _mapService.InitializeGeocoder();

                    // Reached only after the geocoder is ready, so a geocoder failure leaves no
                    // map shown and the catch clears _map.
                    MyMapView.Map = _map;

                    // Applies whatever segment the control holds now, which OnAppearing may
                    // already have set from the view model.
                    SetVisibleParkingLayer(segmentControl.SelectedSegment);

                    // Location setup waits for MyMapView to report a LocationDisplay, and each
                    // such report reruns InitializeLocationDisplayWhenReady; the handler is added
                    // only when the build succeeds.
                    MyMapView.PropertyChanged += async (o, e) =>
                    {
                        if (e.PropertyName == nameof(MyMapView.LocationDisplay) && MyMapView.LocationDisplay != null)
                        {
                            await InitializeLocationDisplayWhenReady();
                        }
                    };
                }
                catch (Exception ex)
                {
                    // Clearing _map lets the next OnAppearing start a fresh build, which recreates
                    // the basemap and day layers.
                    _map = null;
                    LogHelper.LogError(ex);
                }
            });

        }

        /// <summary>
        /// Checks location permission without requesting it; when it is not granted, a
        /// go-to-settings message is sent instead.
        /// </summary>
        private async Task InitializeLocationDisplayWhenReady()
        {
            bool isInitialized = false;
            try
            {
                PermissionStatus locationServicesPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (locationServicesPermissionStatus == PermissionStatus.Granted)
                {
                    // Removing before adding keeps a single tap subscription when this method runs
                    // more than once.
                    MyMapView.GeoViewTapped -= MyMapView_GeoViewTapped;
                    MyMapView.GeoViewTapped += MyMapView_GeoViewTapped;
                    MyMapView.LocationDisplay.IsEnabled = true;
                    await MyMapView.LocationDisplay.DataSource.StartAsync();
                    SetVisibleParkingLayer(segmentControl.SelectedSegment);
                    // Auto-pan happens only when the user's map location lies inside the service's
                    // area. GetIsUserInZalreren returns false until a position is known.
                    if (GetIsUserInZalreren())
                    {
                        MyMapView.LocationDisplay.AutoPanMode = LocationDisplayAutoPanMode.Recenter;
                    }

                    isInitialized = true;
                }
                else
                {
                    _messagePubSubService.SendGoToDeviceSettingsMessage();
                    return;
                }
            }
            catch (Exception ex)
            {
                isInitialized = false;
                LogHelper.LogError(ex);
            }

            // The flag is copied only at the end, so a denied permission (early return) leaves
            // isMapInitialized false.
            isMapInitialized = isInitialized;
        }

        /// <summary>
        /// Routes three view model properties: visibility calls this page's own appearing and
        /// disappearing hooks, the segment moves the control and overlay, and a geocode result
        /// redraws the search pin.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (MapViewModel)sender;
            if (e.PropertyName == nameof(vm.IsViewVisible))
            {
                if (vm.IsViewVisible)
                    this.OnAppearing();
                else
                    this.OnDisappearing();
            }
            else if (e.PropertyName == nameof(vm.CurrentSegment))
            {
                // A segment changed while hidden is not applied here; OnAppearing picks it up from
                // vm.CurrentSegment.
                if (vm.IsViewVisible && this.hasBeenViewed)
                {
                    segmentControl.SelectedSegment = vm.CurrentSegment;
                    SetVisibleParkingLayer(vm.CurrentSegment);
                }
            }
            else if (e.PropertyName == nameof(vm.CurrentGeocodeResult))
            {
                UpdateSearch();
            }
        }

        /// <summary>
        /// The control's index goes to the view model through its command and is applied to the map
        /// straight away, without the hasBeenViewed check.
        /// </summary>
        private void SegmentControl_SelectedSegmentChanged(object sender, int e)
        {
            var vm = (MapViewModel)BindingContext;
            vm.SetCurrentSegmentCommand.Execute(e);
            SetVisibleParkingLayer(e);
        }

        /// <summary>
        /// Worked cases: index 2 shows Day3, index -1 shows no overlay, and an out-of-range index
        /// such as 5 falls back to Day1.
        /// </summary>
        private void SetVisibleParkingLayer(int selectedIndex)
        {
            if (dayLayer != null)
            {
                // Clear removes every operational layer, not only dayLayer, so at most one overlay
                // added here is ever on the map.
                _map.OperationalLayers.Clear();
            }

            switch (selectedIndex)
            {
                case 0:
                    dayLayer = Day1;
                    break;
                case 1:
                    dayLayer = Day2;
                    break;
                case 2:
                    dayLayer = Day3;
                    break;
                case -1:
                    // No selected segment
                    dayLayer = null;
                    break;
                default:
                    // Error case, revert to day one map
                    dayLayer = Day1;
                    break;
            }

            if (dayLayer != null) _map.OperationalLayers.Add(dayLayer);

            MyMapView.Map = _map;
            // Marks the page as viewed, which enables the CurrentSegment branch in
            // Vm_PropertyChanged.
            hasBeenViewed = true;
        }

        /// <summary>
        /// Unlike InitializeLocationDisplayWhenReady, this handler requests permission. If
        /// permission is still refused, it reports this through the view model. Otherwise it starts
        /// the location source if needed, then recenters or shows an alert depending on
        /// GetIsUserInZalreren.
        /// </summary>
        private void Handle_LocateMeClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var locationServicesPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                // Any status other than granted asks again, since a platform may report a
                // permission it never asked for as denied.
                if (locationServicesPermissionStatus != PermissionStatus.Granted)
                {
                    locationServicesPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (locationServicesPermissionStatus != PermissionStatus.Granted)
                {
                    ((MapViewModel)BindingContext).DisplayLocationServicesNotEnabledCommand.Execute(null);
                    return;
                }

                if( !MyMapView.LocationDisplay.DataSource.IsStarted)
                {
                    await MyMapView.LocationDisplay.DataSource.StartAsync();
                }

                if (GetIsUserInZalreren())
                    MyMapView.LocationDisplay.AutoPanMode = LocationDisplayAutoPanMode.Recenter;
                else
                    ((MapViewModel)BindingContext).DisplayAlertLocationNotInZalrerenCommand.Execute(null);
            });
        }

        /// <summary>
        /// Every graphics overlay is cleared first, so a null result simply removes the previous
        /// pin.
        /// </summary>
        private async void UpdateSearch()
        {
            MapViewModel vm = (MapViewModel)BindingContext;
            if (vm == null) return;

            MyMapView.GraphicsOverlays.Clear();
            if (vm.CurrentGeocodeResult == null) return;
            try
            {
                GraphicsOverlay resultOverlay = new GraphicsOverlay();
                Graphic point = await GraphicForPoint(vm.CurrentGeocodeResult.DisplayLocation);
                resultOverlay.Graphics.Add(point);
                MyMapView.GraphicsOverlays.Add(resultOverlay);

                // The zoom and the search overlay hiding happen only after the pin is added; a
                // failure earlier skips both and is logged.
                MyMapView.SetViewpoint(new Viewpoint(vm.CurrentGeocodeResult.Extent));
                vm.HideSearchOverlayCommand.Execute(null);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Builds the pin from an embedded image resource. If loading fails, the error is logged
        /// and the graphic is still returned, with a null symbol.
        /// </summary>
        private async Task<Graphic> GraphicForPoint(MapPoint point)
        {
            PictureMarkerSymbol pinSymbol = null;
            try
            {
                // Get the executing assembly
                var currentAssembly = Assembly.GetExecutingAssembly();

                // Get the resource path for the image
                string imagePath = "SnowParking.Resources.MapPinStarBlue.png";

                // Get the stream of the image resource
                using Stream resourceStream = currentAssembly.GetManifestResourceStream(imagePath);

                // Convert stream to pinSymbol
                pinSymbol = await PictureMarkerSymbol.CreateAsync(resourceStream);

                pinSymbol.Width = 60;
                pinSymbol.Height = 60;
                pinSymbol.LeaderOffsetX = 30;
                pinSymbol.OffsetY = 14;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return new Graphic(point, pinSymbol);
        }

        /// <summary>
        /// Identifies graphics within a 12-pixel tolerance of the tap, with the popups-only flag
        /// off. Only a hit on a graphic, such as the search pin, leads to a reverse geocode and a
        /// callout with the first result's Address attribute. A miss dismisses any callout, and an
        /// empty address list throws inside the try and is logged.
        /// </summary>
        private async void MyMapView_GeoViewTapped(object sender, GeoViewInputEventArgs e)
        {
            try
            {
                IReadOnlyList<IdentifyGraphicsOverlayResult> results = await MyMapView.IdentifyGraphicsOverlaysAsync(e.Position, 12, false);
                if (results.Count < 1 || results.First().Graphics.Count < 1)
                {
                    MyMapView.DismissCallout();
                    return;
                }
                IReadOnlyList<GeocodeResult> addresses = await _mapService.ReverseGeocodeAsync(e.Location);
                GeocodeResult address = addresses.First();
                string calloutTitle = address.Attributes["Address"].ToString();
                CalloutDefinition calloutBody = new CalloutDefinition(calloutTitle);
                if (MyMapView.IsCalloutVisible)
                {
                    MyMapView.DismissCallout();
                }
                MyMapView.ShowCalloutAt(e.Location, calloutBody);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Forwards the typed text to the view model, which owns the search; nothing happens
        /// without a binding context.
        /// </summary>
        private void searchOverlayView_SearchTextChanged(object sender, string e)
        {
            var vm = (MapViewModel)BindingContext;
            if (vm == null) return;
            vm.SearchTextChangedCommand.Execute(e);
        }

        /// <summary>
        /// Only OnSleep is handled, by stopping a started location source. The source starts again
        /// only through InitializeLocationDisplayWhenReady or the locate-me button.
        /// </summary>
        private void SubscribeToAppLifeCycleMessages()
        {
            _messagePubSubService.Subscribe<AppLifeCycleMessage>(this, (message) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (message.AppLifeCycleType == AppLifeCycleType.OnSleep)
                    {
                        try
                        {
                            bool shouldStop = MyMapView?.LocationDisplay?.DataSource?.IsStarted == true;
                            if (shouldStop) await MyMapView.LocationDisplay.DataSource.StopAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError(ex);
                        }
                    }
                });
            });
        }
    }
}
