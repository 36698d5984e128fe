// Stand-in for the ArcGIS Runtime SDK for Xamarin.Forms, which no registry here serves: geometry,
// computed on the plane of its spatial reference. Only the members the app calls.
using System;

namespace Esri.ArcGISRuntime
{
    public static class ArcGISRuntimeEnvironment
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// No licence key is accepted here: the key is reported invalid and the runtime goes on at
        /// its developer level, as it does without a licence.
        /// </summary>
        public static void SetLicense(string licenseKey)
        {
            Console.Error.WriteLine("[arcgis] licence key is invalid; running at developer level");
        }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }
}

namespace Esri.ArcGISRuntime.Geometry
{
    public class SpatialReference
    {
        internal SpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        public int Wkid { get; }
    }

    public static class SpatialReferences
    {
        public static SpatialReference WebMercator { get; } = new SpatialReference(3857);

        internal static SpatialReference Wgs84 { get; } = new SpatialReference(4326);
    }

    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        internal abstract Envelope Extent { get; }
    }

    public class MapPoint : Geometry
    {
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        internal override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);

        public override string ToString() => $"({X:0}, {Y:0})";
    }

    public class Envelope : Geometry
    {
        public Envelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(xMin, xMax);
            YMin = Math.Min(yMin, yMax);
            XMax = Math.Max(xMin, xMax);
            YMax = Math.Max(yMin, yMax);
        }

        public double XMin { get; }

        public double YMin { get; }

        public double XMax { get; }

        public double YMax { get; }

        public double Width => XMax - XMin;

        public double Height => YMax - YMin;

        public MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);

        internal override Envelope Extent => this;
    }

    public static class GeometryEngine
    {
        /// <summary>
        /// True when the two geometries share at least one point, edges included.
        /// </summary>
        public static bool Intersects(Geometry geometry1, Geometry geometry2)
        {
            var a = Check(geometry1, geometry2);
            var b = geometry2.Extent;
            return a.XMin <= b.XMax && b.XMin <= a.XMax && a.YMin <= b.YMax && b.YMin <= a.YMax;
        }

        internal static MapPoint ToWebMercator(double latitude, double longitude)
        {
            const double radius = 6378137;
            var x = longitude * Math.PI / 180 * radius;
            var y = Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360)) * radius;
            return new MapPoint(x, y, SpatialReferences.WebMercator);
        }

        private static Envelope Check(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null) throw new ArgumentNullException(nameof(geometry1));
            if (geometry2 == null) throw new ArgumentNullException(nameof(geometry2));
            if (geometry1.SpatialReference?.Wkid != geometry2.SpatialReference?.Wkid)
            {
                throw new ArgumentException("The geometries have different spatial references.");
            }
            return geometry1.Extent;
        }
    }
}

// MapService imports these two namespaces but calls nothing in them; each holds one internal type
// so that the namespace exists.
namespace Esri.ArcGISRuntime.Portal
{
    internal static class NamespaceHolder
    {
    }
}

namespace Esri.ArcGISRuntime.Security
{
    internal static class NamespaceHolder
    {
    }
}
