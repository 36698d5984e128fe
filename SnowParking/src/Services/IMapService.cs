/*
 * Map and geocoding operations on ArcGIS Runtime types. They cover the starting extent, item URLs,
 * address suggestions and their geocode results, reverse geocoding of a map point, and a test of
 * whether a geometry lies in Zalreren.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Tasks.Geocoding;

namespace SnowParking.Services
{
    public interface IMapService
    {
        Envelope InitialLocationEnvelope { get; }

        List<string> ItemURLs { get; }

        Task<GeocodeResult> GetGeocodeResult(SuggestResult searchResult);

        Task<List<SuggestResult>> GetSearchResults(string searchText);

        Task<bool> InitializeGeocoder();

        bool IsGeometryInZalreren(Geometry geometry);

        Task<IReadOnlyList<GeocodeResult>> ReverseGeocodeAsync(MapPoint mapPoint);
    }
}
