// Stand-in for the ArcGIS Runtime SDK for Xamarin.Forms, which no registry here serves. The
// geocoding server can't be reached: LocatorTask searches a small address table shipped with the
// stand-in (addresses in Brivaro, MN and a few elsewhere, as Web Mercator points).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Tasks.Geocoding
{
    public class SuggestParameters
    {
        public Geometry.Geometry SearchArea { get; set; }

        public int MaxResults { get; set; }
    }

    public class SuggestResult
    {
        internal SuggestResult(Address address)
        {
            Address = address;
        }

        public string Label => Address.Label;

        internal Address Address { get; }

        public override string ToString() => Label;
    }

    public class GeocodeResult
    {
        internal GeocodeResult(Address address)
        {
            Label = address.Label;
            DisplayLocation = address.Point;
            // The extent frames about two blocks around the address.
            Extent = new Envelope(address.Point.X - 250, address.Point.Y - 250, address.Point.X + 250, address.Point.Y + 250, address.Point.SpatialReference);
            Attributes = new Dictionary<string, object>
            {
                { "Address", address.Street },
                { "City", address.City },
                { "Region", address.Region },
                { "Postal", address.Postal },
            };
        }

        public string Label { get; }

        public MapPoint DisplayLocation { get; }

        public Envelope Extent { get; }

        public IDictionary<string, object> Attributes { get; }
    }

    public class LocatorTask
    {
        private LocatorTask(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }

        public static Task<LocatorTask> CreateAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            // The locator is returned without any request to the URI, so a wrong or unreachable
            // address never fails here, while the real CreateAsync loads the locator's service
            // information first.
            return Task.FromResult(new LocatorTask(uri));
        }

        /// <summary>
        /// Addresses whose label holds every word of the text, in any case; those inside the
        /// search area come first, and at most MaxResults are returned.
        /// </summary>
        public Task<IReadOnlyList<SuggestResult>> SuggestAsync(string searchText, SuggestParameters parameters)
        {
            var words = (searchText ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<Address> matches = Address.Table
                .Where(a => words.Length > 0 && words.All(w => a.Label.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(a => parameters?.SearchArea != null && GeometryEngine.Intersects(parameters.SearchArea, a.Point) ? 0 : 1);
            if (parameters != null && parameters.MaxResults > 0) matches = matches.Take(parameters.MaxResults);
            return Task.FromResult<IReadOnlyList<SuggestResult>>(matches.Select(a => new SuggestResult(a)).ToList());
        }

        public Task<IReadOnlyList<GeocodeResult>> GeocodeAsync(SuggestResult suggestResult)
        {
            if (suggestResult == null) throw new ArgumentNullException(nameof(suggestResult));
            // The result comes from the table entry that the suggestion holds, so it always has
            // one item.
            return Task.FromResult<IReadOnlyList<GeocodeResult>>(new[] { new GeocodeResult(suggestResult.Address) });
        }

        /// <summary>
        /// The nearest address within 500 metres, or none.
        /// </summary>
        public Task<IReadOnlyList<GeocodeResult>> ReverseGeocodeAsync(MapPoint location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            // X and Y are compared as they stand, so a location in another spatial reference is
            // not projected to Web Mercator first, as the real locator does.
            var nearest = Address.Table
                .Select(a => new { Address = a, Distance = Math.Sqrt(Math.Pow(a.Point.X - location.X, 2) + Math.Pow(a.Point.Y - location.Y, 2)) })
                .Where(a => a.Distance <= 500)
                .OrderBy(a => a.Distance)
                .Select(a => new GeocodeResult(a.Address))
                .Take(1)
                .ToList();
            return Task.FromResult<IReadOnlyList<GeocodeResult>>(nearest);
        }
    }

    internal class Address
    {
        private Address(string street, string city, string region, string postal, double x, double y)
        {
            Street = street;
            City = city;
            Region = region;
            Postal = postal;
            Point = new MapPoint(x, y, SpatialReferences.WebMercator);
        }

        public string Street { get; }

        public string City { get; }

        public string Region { get; }

        public string Postal { get; }

        public MapPoint Point { get; }

        public string Label => $"{Street}, {City}, {Region}, {Postal}";

        /// <summary>
        /// The stand-in's address data: Brivaro, MN lies between x -10424537 and -10339157 and
        /// y 5593907 and 5639999; the last four addresses lie elsewhere.
        /// </summary>
        public static readonly IReadOnlyList<Address> Table = new[]
        {
            new Address("100 Main St", "Brivaro", "MN", "55401", -10381850, 5616950),
            new Address("215 Main St", "Brivaro", "MN", "55401", -10381620, 5617310),
            new Address("350 Lake St", "Brivaro", "MN", "55408", -10383900, 5612400),
            new Address("1200 Lake St", "Brivaro", "MN", "55408", -10380100, 5612450),
            new Address("42 Elm St", "Brivaro", "MN", "55404", -10379400, 5615200),
            new Address("815 Oak St", "Brivaro", "MN", "55414", -10376900, 5618800),
            new Address("901 Pine St", "Brivaro", "MN", "55405", -10386300, 5617900),
            new Address("77 River St", "Brivaro", "MN", "55401", -10380700, 5619600),
            new Address("2600 Hennen Ave", "Brivaro", "MN", "55405", -10387800, 5614100),
            new Address("1500 University Ave", "Brivaro", "MN", "55414", -10375200, 5620300),
            new Address("3000 Lyndale Ave", "Brivaro", "MN", "55408", -10385200, 5609800),
            new Address("100 Main St", "Brivaro", "WI", "54001", -10300500, 5620100),
            new Address("40 Lake St", "Duluth", "MN", "55802", -10260800, 5884500),
            new Address("12 Main St", "Fargo", "ND", "58102", -10553300, 5900400),
            new Address("5 Brivaro Rd", "Rochester", "MN", "55901", -10297000, 5466000),
        };
    }
}
