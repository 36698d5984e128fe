/*
 * Drives the map tab. It keeps the snow emergency status, turns it into a selected day among three
 * Day segments, and shows an overlay with that day's hours text and title. The status is first
 * read from Preferences and is later replaced by SnowStatusUpdatedMessage broadcasts, which are
 * applied on the main thread. When the map becomes the visible tab, CurrentSegment is reset to
 * today's index, and each CurrentSegment change rewrites OverlayHoursText and OverlayTitle.
 * Address search goes through IMapService: typed text fills SearchResultsCollection with
 * suggestions, and picking one geocodes it into CurrentGeocodeResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Xamarin.Essentials;
using Xamarin.Forms;

using SnowParking.Extensions;
using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.Models;
using SnowParking.Services;

namespace SnowParking.ViewModels
{
    public class MapViewModel : ViewModelBase
    {
        #region Private Fields
        private IFormsService _formsService;
        private IMapService _mapService;
        private IMessagePubSubService _messagePubSubService;

        /// <summary>
        /// Read by GetTodayIndex and GetSegmentsList. It is set at construction from Preferences
        /// and is then replaced by status update messages.
        /// </summary>
        private SnowEmergencyStatusType snowEmergencyStatusType;

        private GeocodeResult currentGeocodeResult;
        private SuggestResult currentSearchResult;

        private TabType currentTab = TabType.Startup;

        /// <summary>
        /// -1 means no emergency day is selected, and SetHoursText and SetTitleText then use the
        /// general rules text and title.
        /// </summary>
        private int currentSegment = -1;

        private bool isVisibleOverlay;
        private bool isVisibleSearchOverlay;
        private bool isViewVisible = false;

        private string overlayHoursText;
        private string overlayTitle;

        /// <summary>
        /// The collection is replaced, not edited, so bindings get a new reference after each
        /// search.
        /// </summary>
        private ObservableCollection<SuggestResult> _searchResultsCollection;
        #endregion

        #region Constructors
        public MapViewModel(IFormsService formsService, IMapService mapService, IMessagePubSubService messagePubSubService)
        {
            _formsService = formsService;
            _mapService = mapService;
            _messagePubSubService = messagePubSubService;

            DisplayAlertLocationNotInZalrerenCommand = new Command(() => ExecuteDisplayAlertLocationNotInZalrerenCommand());
            DisplayLocationServicesNotEnabledCommand = new Command(async () => await ExecuteDisplayLocationServicesNotEnabledCommand());
            HideOverlayCommand = new Command(() => IsVisibleOverlay = false);
            HideSearchOverlayCommand = new Command(() => SetIsVisibleSearchOverlay(false));
            InfoButtonCommand = new Command(() => ShowInfo());
            SearchButtonCommand = new Command(() => SetIsVisibleSearchOverlay(true));

            // SearchCommand and SearchTextChangedCommand run the same search, so submitting text
            // and typing it behave alike.
            SearchCommand = new Command(async (obj) => await ExecuteSearchTextChangedCommand(obj));
            // The parameter is cast to SuggestResult. A null parameter gets through the cast and
            // only clears the suggestions.
            SearchResultSelectedCommand = new Command(async (obj) => await ExecuteSearchResultSelectedCommand((SuggestResult)obj));
            SearchTextChangedCommand = new Command(async (obj) => await ExecuteSearchTextChangedCommand(obj));
            // The parameter must be a boxed int; unboxing any other type, or null, throws.
            SetCurrentSegmentCommand = new Command((obj) => CurrentSegment = (int)obj);

            InitEmergencyStatus();
            SubscribeToSnowStatusUpdates();
        }
        #endregion

        #region Public Properties
        public GeocodeResult CurrentGeocodeResult
        {
            get { return currentGeocodeResult; }
            set { SetProperty(ref currentGeocodeResult, value); }
        }
        public TabType CurrentTab
        {
            get { return currentTab; }
            set
            {
                SetProperty(ref currentTab, value);
                // Only the Map tab makes this view visible. SetIsViewVisible ignores a repeat
                // value, so moving between other tabs changes nothing here.
                SetIsViewVisible(currentTab == TabType.Map);
            }
        }
        public SuggestResult CurrentSearchResult
        {
            get { return currentSearchResult; }
            set { SetProperty(ref currentSearchResult, value); }
        }
        public int CurrentSegment
        {
            get { return currentSegment; }
            set
            {
                SetProperty(ref currentSegment, value);
                // Keeps an open overlay describing the selected day.
                SetHoursText();
                SetTitleText();
            }
        }

        public Command DisplayAlertLocationNotInZalrerenCommand { get; private set; }
        public Command DisplayLocationServicesNotEnabledCommand { get; private set; }
        public Command HideOverlayCommand { get; private set; }
        public Command HideSearchOverlayCommand { get; private set; }
        public Command InfoButtonCommand { get; set; }

        public bool IsVisibleOverlay
        {
            get
            {
                return isVisibleOverlay;
            }
            private set
            {
                SetProperty(ref isVisibleOverlay, value);
            }
        }

        public bool IsVisibleSearchOverlay
        {
            get { return isVisibleSearchOverlay; }
            private set { SetProperty(ref isVisibleSearchOverlay, value); }
        }
        public bool IsViewVisible
        {
            get { return isViewVisible; }
            private set { SetProperty(ref isViewVisible, value); }
        }
        public Command LocateMeButtonCommand { get; set; }
        public string OverlayHoursText
        {
            get
            {
                return overlayHoursText;
            }
            private set
            {
                SetProperty(ref overlayHoursText, value);
            }
        }

        public string OverlayTitle
        {
            get
            {
                return overlayTitle;
            }
            private set
            {
                SetProperty(ref overlayTitle, value);
            }
        }
        public Command SearchButtonCommand { get; private set; }
        public Command SearchCommand { get; private set; }
        public Command SearchResultSelectedCommand { get; private set; }
        public ObservableCollection<SuggestResult> SearchResultsCollection
        {
            get { return _searchResultsCollection; }
            private set { SetProperty(ref _searchResultsCollection, value); }
        }
        public Command SearchTextChangedCommand { get; private set; }
        /// <summary>
        /// A new list is built from the current status on every read.
        /// </summary>
        public List<Segment> SegmentsList => GetSegmentsList();
        public Command SetCurrentSegmentCommand { get; private set; }
        #endregion

        #region Private Methods
        private void ExecuteDisplayAlertLocationNotInZalrerenCommand()
        {
            // Shown for 3.5 seconds at the bottom of the screen through DisplayToastMessage.
            DisplayToastMessage(AppResources.ErrorMessageLocationIsNotInBrivaro, 3500);
        }

        private async Task ExecuteDisplayLocationServicesNotEnabledCommand()
        {
            // The cancel button is labelled OK and no callback is passed. The result is true only
            // when the device settings button is chosen.
            var result = await DisplayConfirm(AppResources.AlertTextError,
                                    AppResources.ErrorMessageLocationServicesNotEnabled,
                                    AppResources.ButtonTextGoToDeviceSettings,
                                    null,
                                    AppResources.ButtonTextOk);

            if (result)
            {
               _messagePubSubService.SendGoToDeviceSettingsMessage();
            }
        }

        private async Task ExecuteSearchResultSelectedCommand(SuggestResult searchResult)
        {
            // A null selection clears the suggestion list and skips geocoding.
            if (searchResult == null)
            {
                SearchResultsCollection = new ObservableCollection<SuggestResult>();
                return;
            }

            // CurrentSearchResult is set before the geocode is requested, so it changes first and
            // CurrentGeocodeResult follows once IMapService answers.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                CurrentSearchResult = searchResult;
                var geocodeResult = await _mapService.GetGeocodeResult(searchResult);
                CurrentGeocodeResult = geocodeResult;
            });
        }

        private async Task ExecuteSearchTextChangedCommand(Object newTextObject)
        {
            // Null text is ignored. Any other object reaches IMapService through ToString.
            if (newTextObject == null) return;

            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var results = await _mapService.GetSearchResults(newTextObject.ToString());

                    // When the search returns nothing, the earlier suggestions stay on screen.
                    if (Is.NullOrEmpty(results)) return;

                    // Need to wrap in a new observable collection for the ListView to update
                    SearchResultsCollection = new ObservableCollection<SuggestResult>(results);
                });
            }
            catch (Exception ex)
            {
                // Failures in the search or in the update are logged and dropped, so the command's
                // task still completes.
                ex.LogError();
            }
        }

        /// <summary>
        /// Maps the status to a zero-based day index. For example, SnowEmergencyDay2 gives 1 and
        /// SnowEmergencyDay3 gives 2. Any status not named below keeps the starting -1, the same as
        /// no emergency.
        /// </summary>
        private int GetTodayIndex()
        {
            var todayIndex = -1;

            if (snowEmergencyStatusType == SnowEmergencyStatusType.NoEmergency
                || snowEmergencyStatusType == SnowEmergencyStatusType.ParkingRestrictions
                || snowEmergencyStatusType == SnowEmergencyStatusType.Unknown)
            {
                todayIndex = -1;
            }
            else if (snowEmergencyStatusType == SnowEmergencyStatusType.SnowEmergencyDay1
                     || snowEmergencyStatusType == SnowEmergencyStatusType.SnowEmergencyDeclared)
            {
                todayIndex = 0;
            }
            else if (snowEmergencyStatusType == SnowEmergencyStatusType.SnowEmergencyDay2)
            {
                todayIndex = 1;
            }
            else if (snowEmergencyStatusType == SnowEmergencyStatusType.SnowEmergencyDay2Completed
                     || snowEmergencyStatusType == SnowEmergencyStatusType.SnowEmergencyDay3)
            {
                todayIndex = 2;
            }

            return todayIndex;
        }

        private List<Segment> GetSegmentsList()
        {
            var todayIndex = GetTodayIndex();
            var segmentsList = new List<Segment>();
            var isSelected = false;
            var title = "";

            // Always builds three segments titled Day 1 to Day 3. With a today index of 1 only the
            // second segment is selected, and with -1 none is.
            for (var i = 0; i < 3; i++)
            {
                isSelected = i == todayIndex;
                title = $"Day {i + 1}";

                segmentsList.Add(new Segment
                {
                    IsSelected = isSelected,
                    SegmentIndex = i,
                    Title = title
                });
            }

            return segmentsList;
        }

        private void InitEmergencyStatus()
        {
            var snowEmergencyString = Preferences.Get(SettingsHelper.SnowStatus, null);

            // SnowEmergencyDay1 is passed to ToEnum as the fallback for a missing stored value.
            snowEmergencyStatusType = snowEmergencyString.ToEnum(SnowEmergencyStatusType.SnowEmergencyDay1);

            OnPropertyChanged(nameof(IsViewVisible));
        }

        private void SetHoursText()
        {
            // -1 picks the general hours, 0 to 2 pick the Day 1 to Day 3 texts, and any other
            // index uses the Day 3 text.
            var hoursText = CurrentSegment switch
            {
                -1 => AppResources.MapViewOverlayDay0Hours,
                0 => AppResources.MapViewOverlayDay1Hours,
                1 => AppResources.MapViewOverlayDay2Hours,
                2 => AppResources.MapViewOverlayDay3Hours,
                _ => AppResources.MapViewOverlayDay3Hours,
            };

            // The resource text holds backslash followed by n as two characters, and this turns
            // each pair into a real line break.
            OverlayHoursText = hoursText.Replace("\\n", "\n");
        }

        private void SetIsViewVisible(bool newVisibility)
        {
            // Returns early on a repeat value, so setting the same tab again does not reset the
            // chosen day.
            if (IsViewVisible == newVisibility) return;

            IsViewVisible = newVisibility;

            // Each time the map is shown, the segment jumps back to today and replaces any day the
            // user picked before.
            if(newVisibility) CurrentSegment = GetTodayIndex();
        }

        private void SetIsVisibleSearchOverlay(bool isVisible)
        {
            IsVisibleSearchOverlay = isVisible;
            // Opening and closing the search both start from an empty suggestion list.
            SearchResultsCollection = new ObservableCollection<SuggestResult>();
        }

        private void SetSnowEmergencyStatusType(SnowStatusUpdatedMessage message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only the stored status changes here. Segments and overlay text pick it up on
                // their next read or on the next segment change.
                if (snowEmergencyStatusType == message.SnowEmergencyStatusType) return;

                snowEmergencyStatusType = message.SnowEmergencyStatusType;
            });
        }

        private void SetTitleText()
        {
            var overlayNumber = CurrentSegment + 1;

            // Example: segment -1 gives an overlayNumber of 0 and the title "Parking Rules", while
            // segment 1 gives "Day 2 Parking Rules".
            OverlayTitle = overlayNumber == 0 ? "Parking Rules" : $"Day {overlayNumber} Parking Rules";
        }

        private void ShowInfo()
        {
            IsVisibleOverlay = true;

            SetHoursText();
            SetTitleText();

            // Raised even when the value has not changed, so bound controls read the current
            // selection again.
            OnPropertyChanged(nameof(CurrentSegment));
        }

        private void SubscribeToSnowStatusUpdates()
        {
            _messagePubSubService.Subscribe<SnowStatusUpdatedMessage>(this, message =>
            {
                // The handler passes the message to the main thread, where
                // SetSnowEmergencyStatusType applies it.
                _formsService.OnMainThread(() => SetSnowEmergencyStatusType(message));
            });
        }
        #endregion
    }
}
