// Stand-in for the ArcGIS Runtime SDK for Xamarin.Forms, which no registry here serves: the MapView
// control without a renderer. It keeps its map, viewpoint, graphics and callout as state, turns
// screen points into map points over a fixed 360 by 480 unit viewport, and makes its LocationDisplay
// once a map is set, raising PropertyChanged("LocationDisplay") as the platform view does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Xamarin.Forms;

namespace Esri.ArcGISRuntime.Xamarin.Forms
{
    public class GeoViewInputEventArgs : EventArgs
    {
        internal GeoViewInputEventArgs(Point position, MapPoint location)
        {
            Position = position;
            Location = location;
        }

        /// <summary>
        /// The tapped point on screen, in device-independent units.
        /// </summary>
        public Point Position { get; }

        public MapPoint Location { get; }
    }

    public class MapView : View
    {
        private const double ViewportWidth = 360;
        private const double ViewportHeight = 480;

        private Map map;
        private LocationDisplay locationDisplay;
        private MapPoint center;
        private double resolution = 1;

        public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;

        /// <summary>
        /// Setting the first map shows its initial viewpoint; the location display follows on the
        /// next turn of the main loop.
        /// </summary>
        public Map Map
        {
            get => map;
            set
            {
                map = value;
                OnPropertyChanged();
                if (map == null) return;
                if (center == null && map.InitialViewpoint != null) SetViewpoint(map.InitialViewpoint);
                if (locationDisplay == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (locationDisplay != null) return;
                        locationDisplay = new LocationDisplay(point => SetViewpoint(new Viewpoint(point)));
                        OnPropertyChanged(nameof(LocationDisplay));
                    });
                }
            }
        }

        public LocationDisplay LocationDisplay => locationDisplay;

        public ObservableCollection<GraphicsOverlay> GraphicsOverlays { get; } = new ObservableCollection<GraphicsOverlay>();

        public bool IsCalloutVisible => Callout != null;

        /// <summary>
        /// The callout on screen, or null.
        /// </summary>
        public CalloutDefinition Callout { get; private set; }

        /// <summary>
        /// An envelope fills the viewport; a point keeps the scale and moves the centre there.
        /// </summary>
        public void SetViewpoint(Viewpoint viewpoint)
        {
            if (viewpoint.TargetGeometry is Envelope envelope)
            {
                center = envelope.GetCenter();
                resolution = Math.Max(Math.Max(envelope.Width / ViewportWidth, envelope.Height / ViewportHeight), 0.01);
            }
            else if (viewpoint.TargetGeometry is MapPoint point)
            {
                center = point;
            }
        }

        /// <summary>
        /// The map's centre and the extent that the viewport shows.
        /// </summary>
        public Viewpoint GetCurrentViewpoint()
        {
            return center == null ? null : new Viewpoint(new Envelope(
                center.X - resolution * ViewportWidth / 2, center.Y - resolution * ViewportHeight / 2,
                center.X + resolution * ViewportWidth / 2, center.Y + resolution * ViewportHeight / 2, center.SpatialReference));
        }

        private MapPoint ScreenToLocation(Point screenPoint)
        {
            if (center == null) return null;
            return new MapPoint(
                center.X + (screenPoint.X - ViewportWidth / 2) * resolution,
                center.Y - (screenPoint.Y - ViewportHeight / 2) * resolution,
                center.SpatialReference);
        }

        private Point LocationToScreen(MapPoint location)
        {
            return new Point(
                ViewportWidth / 2 + (location.X - center.X) / resolution,
                ViewportHeight / 2 - (location.Y - center.Y) / resolution);
        }

        /// <summary>
        /// The user's tap at a screen point; raises GeoViewTapped with the map point under it.
        /// Without a screen point the tap is at the centre of the view.
        /// </summary>
        public void Tap(Point? screenPoint = null)
        {
            var position = screenPoint ?? new Point(ViewportWidth / 2, ViewportHeight / 2);
            GeoViewTapped?.Invoke(this, new GeoViewInputEventArgs(position, ScreenToLocation(position)));
        }

        /// <summary>
        /// The point graphics of each overlay that lie within the tolerance of the screen point.
        /// </summary>
        public Task<IReadOnlyList<IdentifyGraphicsOverlayResult>> IdentifyGraphicsOverlaysAsync(Point screenPoint, double tolerance, bool returnPopupsOnly)
        {
            var results = new List<IdentifyGraphicsOverlayResult>();
            if (center != null && !returnPopupsOnly)
            {
                foreach (var overlay in GraphicsOverlays)
                {
                    var hits = overlay.Graphics
                        .Where(g => g.Geometry is MapPoint point && point.SpatialReference?.Wkid == center.SpatialReference?.Wkid
                            && Distance(LocationToScreen(point), screenPoint) <= tolerance)
                        .ToList();
                    if (hits.Count > 0) results.Add(new IdentifyGraphicsOverlayResult(overlay, hits));
                }
            }
            return Task.FromResult<IReadOnlyList<IdentifyGraphicsOverlayResult>>(results);
        }

        public void ShowCalloutAt(MapPoint location, CalloutDefinition definition)
        {
            Callout = definition;
        }

        public void DismissCallout()
        {
            Callout = null;
        }

        private static double Distance(Point a, Point b) => Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
    }
}
