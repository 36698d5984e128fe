// Stand-in for the ArcGIS Runtime SDK for Xamarin.Forms, which no registry here serves: maps,
// layers, symbols and graphics are state that the stand-in MapView reports; no tile is fetched and
// nothing is drawn. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;

namespace Esri.ArcGISRuntime.Mapping
{
    public abstract class Layer
    {
        public double Opacity { get; set; } = 1;

        public string Name { get; protected set; }
    }

    public class ArcGISTiledLayer : Layer
    {
        /// <summary>
        /// The layer is named after its map service: ".../ParkingDay1/MapServer" gives
        /// "ParkingDay1".
        /// </summary>
        public ArcGISTiledLayer(Uri source)
        {
            Source = source;
            var segments = source.AbsolutePath.Trim('/').Split('/');
            Name = segments.Length > 1 ? segments[segments.Length - 2] : segments.Last();
        }

        public Uri Source { get; }
    }

    public class Basemap
    {
        public Basemap(Layer baseLayer)
        {
            BaseLayers.Add(baseLayer);
        }

        public IList<Layer> BaseLayers { get; } = new List<Layer>();
    }

    public class Viewpoint
    {
        public Viewpoint(Geometry.Geometry targetGeometry)
        {
            TargetGeometry = targetGeometry ?? throw new ArgumentNullException(nameof(targetGeometry));
        }

        public Geometry.Geometry TargetGeometry { get; }
    }

    public class Map
    {
        public Basemap Basemap { get; set; }

        public Viewpoint InitialViewpoint { get; set; }

        public ObservableCollection<Layer> OperationalLayers { get; } = new ObservableCollection<Layer>();
    }
}

namespace Esri.ArcGISRuntime.Data
{
    public class IdentifyGraphicsOverlayResult
    {
        internal IdentifyGraphicsOverlayResult(GraphicsOverlay graphicsOverlay, IReadOnlyList<Graphic> graphics)
        {
            GraphicsOverlay = graphicsOverlay;
            Graphics = graphics;
        }

        public GraphicsOverlay GraphicsOverlay { get; }

        public IReadOnlyList<Graphic> Graphics { get; }
    }
}

namespace Esri.ArcGISRuntime.Symbology
{
    public abstract class Symbol
    {
    }

    public class PictureMarkerSymbol : Symbol
    {
        private PictureMarkerSymbol(byte[] image)
        {
            Image = image;
        }

        public byte[] Image { get; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double LeaderOffsetX { get; set; }

        public double OffsetY { get; set; }

        /// <summary>
        /// Reads a PNG image; throws on a null stream or data that is not a PNG.
        /// </summary>
        public static async Task<PictureMarkerSymbol> CreateAsync(Stream imageStream)
        {
            if (imageStream == null) throw new ArgumentNullException(nameof(imageStream));

            using (var memory = new MemoryStream())
            {
                await imageStream.CopyToAsync(memory);
                var image = memory.ToArray();
                var signature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
                if (image.Length < signature.Length || !image.Take(signature.Length).SequenceEqual(signature))
                {
                    throw new ArgumentException("The image is not a PNG.", nameof(imageStream));
                }
                return new PictureMarkerSymbol(image);
            }
        }
    }
}

namespace Esri.ArcGISRuntime.UI
{
    public class Graphic
    {
        public Graphic(Geometry.Geometry geometry, Symbol symbol)
        {
            Geometry = geometry;
            Symbol = symbol;
        }

        public Geometry.Geometry Geometry { get; set; }

        public Symbol Symbol { get; set; }
    }

    public class GraphicsOverlay
    {
        public ObservableCollection<Graphic> Graphics { get; } = new ObservableCollection<Graphic>();
    }

    public class CalloutDefinition
    {
        public CalloutDefinition(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public enum LocationDisplayAutoPanMode
    {
        Off,
        Recenter
    }

    public class Location
    {
        internal Location(MapPoint position)
        {
            Position = position;
        }

        /// <summary>
        /// Longitude and latitude (WGS 84).
        /// </summary>
        public MapPoint Position { get; }
    }

    /// <summary>
    /// The device's GPS. Its position is the DEVICE_LOCATION setting, "latitude,longitude"; without
    /// it the device has no fix.
    /// </summary>
    public class LocationDataSource
    {
        public bool IsStarted { get; private set; }

        internal Location Location { get; private set; }

        public Task StartAsync()
        {
            var setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            var parts = (setting ?? string.Empty).Split(',');
            // ArcGIS Runtime data sources keep raising location changes as the device moves, but
            // this stub reads one fixed position from DEVICE_LOCATION when started and keeps it
            // until stopped.
            Location = parts.Length == 2
                && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var longitude)
                ? new Location(new MapPoint(longitude, latitude, SpatialReferences.Wgs84))
                : null;
            IsStarted = true;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            IsStarted = false;
            Location = null;
            return Task.CompletedTask;
        }
    }

    public class LocationDisplay
    {
        private readonly Action<MapPoint> recenter;
        private LocationDisplayAutoPanMode autoPanMode;

        internal LocationDisplay(Action<MapPoint> recenter)
        {
            this.recenter = recenter;
        }

        public bool IsEnabled { get; set; }

        public LocationDataSource DataSource { get; } = new LocationDataSource();

        public Location Location => IsEnabled ? DataSource.Location : null;

        /// <summary>
        /// The position in the map's spatial reference (Web Mercator), or null without a fix.
        /// </summary>
        public MapPoint MapLocation => Location == null ? null : GeometryEngine.ToWebMercator(Location.Position.Y, Location.Position.X);

        /// <summary>
        /// Recenter moves the map to the current position at once.
        /// </summary>
        public LocationDisplayAutoPanMode AutoPanMode
        {
            get => autoPanMode;
            set
            {
                autoPanMode = value;
                // Unlike ArcGIS Runtime, which keeps panning the map as the position changes, this
                // stub recenters only once, when the mode is set to Recenter and a fix exists.
                if (value == LocationDisplayAutoPanMode.Recenter && MapLocation != null) recenter(MapLocation);
            }
        }
    }
}
