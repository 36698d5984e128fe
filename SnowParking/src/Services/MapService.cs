/*
 * Wraps a lazily created geocoding locator and a fixed map extent. Search text goes through
 * GetSearchResults, which creates the locator on first use, asks for up to six suggestions within
 * InitialLocationEnvelope and keeps only those whose label names Brivaro. GetGeocodeResult then
 * turns a chosen suggestion into a geocode result. ReverseGeocodeAsync also creates the locator on
 * demand, but GetGeocodeResult expects it to exist already. The constructor asks for
 * location-when-in-use permission on the main thread and does not wait for the answer.
 */
using Acr.UserDialogs;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Portal;
using Esri.ArcGISRuntime.Security;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Esri.ArcGISRuntime.UI;
using SnowParking.Extensions;
using SnowParking.Helpers;
using SnowParking.Models;
using SnowParking.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SnowParking.Services
{
    public class MapService : IMapService, INotifyPropertyChanged
    {

        #region Constructor

        /// <summary>
        /// The permission check is queued to the main thread and not awaited, so construction
        /// returns before the user answers, and nothing here reacts to a refusal.
        /// </summary>
        public MapService()
        {
            // Request permission to access location if not granted.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // Prompts only when the status is not already Granted, so a user who granted it
                // earlier sees no dialog.
                if (status != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

            });

        }

        #endregion // Constructor


        #region Properties

        public static readonly string ImageryTiledLayerUri = "https://tiles.example/arcgis/rest/services/BaseMap/MapServer";

        private LocatorTask _geocoder;

        private Uri _serviceUri = new Uri("https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer");

        /// <summary>
        /// A new envelope in Web Mercator coordinates is built on every read; it is passed as the
        /// suggestion search area and is the area tested by IsGeometryInZalreren.
        /// </summary>
        public Envelope InitialLocationEnvelope { get => new Envelope(-1.0424537087797213E+07, 5.593907272322051E+06, -1.0339156927202787E+07, 5.63999880037795E+06, SpatialReferences.WebMercator); }

        private bool _isInitialized = false;

        public bool IsInitialized
        {
            get => _isInitialized;
            // Assigns only when the value differs and raises no change notification.
            set { if (_isInitialized != value) _isInitialized = value; }
        }

        /// <summary>
        /// Each read returns a new list of three service addresses, so a caller that changes the
        /// list does not affect later reads.
        /// </summary>
        public List<string> ItemURLs { get => new List<string> {
             "https://tiles.example/arcgis/rest/services/ParkingDay1/MapServer"
            ,"https://tiles.example/arcgis/rest/services/ParkingDay2/MapServer"
            ,"https://tiles.example/arcgis/rest/services/ParkingDay3/MapServer"
             }; }

        #endregion // Properties


        #region Methods

        /// <summary>
        /// Precondition: _geocoder must already exist, as after GetSearchResults or
        /// InitializeGeocoder; returns the first match, or null when the locator returns none.
        /// </summary>
        public async Task<GeocodeResult> GetGeocodeResult(Esri.ArcGISRuntime.Tasks.Geocoding.SuggestResult searchResult)
        {
            var geocodeResult = await _geocoder.GeocodeAsync(searchResult);
            return geocodeResult.FirstOrDefault();

        } // end method

        public bool IsGeometryInZalreren(Geometry geometry)
        {
            bool isInZalreren = false;

            try
            {
                // True when the geometry touches or overlaps the envelope at all, not only when it
                // lies wholly inside; an exception from the engine is logged and treated as
                // outside.
                isInZalreren = GeometryEngine.Intersects(this.InitialLocationEnvelope, geometry);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                isInZalreren = false;
            }
            return isInZalreren;

        }


        public async Task<List<Esri.ArcGISRuntime.Tasks.Geocoding.SuggestResult>> GetSearchResults(string searchText)
        {
            var searchResults = new List<Esri.ArcGISRuntime.Tasks.Geocoding.SuggestResult>();

            // Null, empty or whitespace text returns an empty list without creating the locator.
            if (string.IsNullOrWhiteSpace(searchText)) return searchResults;

            try
            {
                // initialize the Geocoder first:
                if (_geocoder == null)
                {
                    // If the locator cannot be created, the caller gets an empty list, the same as
                    // no matches; _geocoder stays null, so the next call tries again.
                    if (!await InitializeGeocoder()) return searchResults;
                }

                // At most six suggestions come back before the label filter, so fewer than six can
                // reach the caller.
                SuggestParameters parameters = new SuggestParameters
                {
                    SearchArea = InitialLocationEnvelope,
                    MaxResults = 6,
                };

                var suggestions = await _geocoder.SuggestAsync(searchText, parameters);

                if (Extensions.Is.NullOrEmpty(suggestions))
                {
                    return searchResults;
                }
                else
                {
                    // Run a check in case there is location returned that isn't in Brivaro
                    foreach (var suggestion in suggestions)
                    {
                        // Upper-casing the label makes the match case-insensitive: for example,
                        // "Main St, Brivaro, Mn" becomes "MAIN ST, BRIVARO, MN" and is kept.
                        if (suggestion.Label.ToUpper().Contains("BRIVARO, MN") || suggestion.Label.ToUpper().Contains("BRIVARO, MINNESOTA"))
                        {
                            searchResults.Add(suggestion);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and whatever was collected before the failure is returned,
                // often an empty list.
                LogHelper.LogError(ex);
            }

            return searchResults;

        } // end method


        public T GetPropertyValue<T>(string name)
        {
            // Reads a public property of this instance by name through reflection and casts it to
            // T; a name with no such property throws.
            return (T)GetType().GetProperty(name).GetValue(this);
        }

        public async Task<bool> InitializeGeocoder()
        {
            try
            {
                // _geocoder is assigned only on success; the other methods check it for null to
                // decide whether to call this again.
                _geocoder = await LocatorTask.CreateAsync(_serviceUri);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                return false;
            }
        }

        public async Task<IReadOnlyList<GeocodeResult>> ReverseGeocodeAsync(MapPoint mapPoint)
        {
            if (_geocoder == null)
            {
                // Returns null, not an empty list, when the locator cannot be created; errors from
                // the reverse lookup itself are not caught here.
                if (!await InitializeGeocoder()) return null;
            }

            var results = await _geocoder.ReverseGeocodeAsync(mapPoint);
            return results;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            // Equal values return false without running onChanged or raising PropertyChanged;
            // otherwise the field is set, then onChanged runs, then the event fires.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        } // end method

        #endregion // Methods
    }
}
