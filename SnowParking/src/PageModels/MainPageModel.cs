/*
 * Drives the main page: it tracks the current tab, polls the snow-status feed on a timer, and
 * turns each result into a status, titles and descriptions that other listeners hear about. The
 * constructor wires the commands, gives the shared URL command to the home and settings view
 * models, picks the start tab and subscribes to life-cycle, tab-change and push messages. Setting
 * CurrentTab or resuming the app starts the timer loop. That loop runs on a background task and
 * hands each fetch to the main thread through a TaskCompletionSource. The last fetch time is kept
 * in Preferences, so the one-minute spacing holds across timer restarts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SnowParking.Helpers;
using SnowParking.Extensions;
using SnowParking.Localization;
using SnowParking.Models;
using SnowParking.Services;
using SnowParking.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SnowParking.PageModels
{
    public class MainPageModel : PageModelBase
    {
        #region Constants

        /// <summary>
        /// Minimum number of seconds between two fetches. It also sets the loop length: 60 s × 2
        /// ticks per second = 120 ticks of 500 ms.
        /// </summary>
        private const int CheckSnowStatusTotalTimeInSeconds = 60;
        /// <summary>
        /// Length of one timer tick. RunTimerLoop counts two ticks per second, so this value and
        /// intervalsPerSecond must change together to keep a 60-second cycle. The push-restart wait
        /// uses the same length.
        /// </summary>
        private const int CheckSnowStatusTimerDelayIntervalInMS = 500;
        /// <summary>
        /// Used both to display the update time and to store and parse the last fetch time with the
        /// en-US culture. The format has no seconds, so a stored time parses back as a whole
        /// minute.
        /// </summary>
        private static string DateTimeFormat = "dddd MMMM dd, yyyy, h:mm tt";

        #endregion


        #region Private Variables

        IFormsService _formsService;
        IMessagePubSubService _messagePubSubService;

        private string appVersionLatestAvailable;

        bool _isAppVersionAvailable = false;
        bool _isGettingSnowStatus = false;
        bool _isTimerEnabled = false;
        bool _isTimerRunning = false;
        bool _isVisibleDebugView = false;
        int _debugViewAppBackgroundedCount;
        int _debugViewAppResumedCount;
        string _debugViewJsonResultsText;
        int _debugViewTabRestartCount;
        string _debugViewUpdateTimeRemaining;
        SnowEmergencyStatusType emergencyStatus;
        string fullScreenButtonText;
        string fullScreenButtonUrl;
        DateTime fullScreenDateTime;
        string fullScreenDescription;
        string fullScreenTitle;
        bool isSnowStatusFullScreen = false;
        HomeViewModel _homeViewModel;
        MapViewModel _mapViewModel;
        PushNotification pushNotification;
        SettingsViewModel _settingsViewModel;
        string snowStatusViewTitle;

        #endregion


        #region Constructors

        public MainPageModel(
            IFormsService formsService,
            HomeViewModel homeViewModel,
            MapViewModel mapViewModel,
            IMessagePubSubService messagePubSubService,
            SettingsViewModel settingsViewModel
        )
        {
            // Dependency Injection
            _formsService = formsService;
            _messagePubSubService = messagePubSubService;

            // Init Variables
            this.Id = DateTime.Now.Ticks.ToString();
            // The commands must exist before the lines below, which hand GoToUrlCommand to the
            // home and settings view models.
            this.InitCommands();
            this.HomeViewModel = homeViewModel;
            this.HomeViewModel.GoToUrlCommand = this.GoToUrlCommand;
            this.MapViewModel = mapViewModel;
            this.SettingsViewModel = settingsViewModel;
            this.SettingsViewModel.GoToUrlCommand = this.GoToUrlCommand;
            this.GoToAppStoreCommand = new Command(async () => await _formsService.GoToLatestVersionInAppStore());
            this.HideDebugViewCommand = new Command(() => IsVisibleDebugView = false);
            this.ShowDebugViewCommand = new Command(() => IsVisibleDebugView = true);
            this.HideOverlayCommand = new Command(() => this.ClearPushNotificationInfo());
            this.IsSnowStatusFullScreen = false;
            // Must come after the three view models are assigned, because the CurrentTab setter
            // writes to each of them. Through CheckShouldRestartTimerLoop it also starts the first
            // timer loop.
            this.InitCurrentTab();
            this.SubscribeToMessages();

            // Kickoff Async Stuff
            Task.Run(async () =>
            {
                // Runs off the calling thread. CheckForAppUpdates catches and logs every
                // exception, so this unawaited task ends quietly on failure.
                await this.CheckForAppUpdates();
            });
        }

        #endregion


        #region Commands

        public Command GoHomeCommand { get; private set; }
        public Command GoToAppStoreCommand { get; private set; }
        public Command GoToMapCommand { get; private set; }
        public Command GoToUrlCommand { get; set; }
        public Command HideDebugViewCommand { get; private set; }
        public Command HideFullScreenSnowStatusCommand { get; private set; }
        public Command HideOverlayCommand { get; private set; }
        public Command HideOverlayViewCommand { get; private set; }
        public Command OnAppearingCommand { get; private set; }
        public Command OnDisappearingCommand { get; private set; }
        public Command ShowDebugViewCommand { get; private set; }
        public Command ShowFullScreenSnowStatusCommand { get; private set; }

        #endregion


        #region Notification Properties

        public string AppVersionLatestAvailable
        {
            get { return appVersionLatestAvailable; }
            set { SetProperty(ref appVersionLatestAvailable, value); }
        }

        #endregion


        #region Bindable Properties

        public string Id { get; set; }

        public TabType CurrentTab
        {
            get => currentTab;
            set
            {
                SetProperty(ref currentTab, value);
                // This runs even when the value is unchanged, because SetProperty's result is
                // ignored here. The child view models are therefore synced and the timer check
                // happens on every assignment.
                HomeViewModel.CurrentTab = MapViewModel.CurrentTab = SettingsViewModel.CurrentTab = value;
                this.CheckShouldRestartTimerLoop();
            }
        }
        TabType currentTab = TabType.Startup;

        public int DebugViewAppBackgroundedCount
        {
            get => _debugViewAppBackgroundedCount;
            set => SetProperty(ref _debugViewAppBackgroundedCount, value);
        }

        public int DebugViewAppResumedCount
        {
            get => _debugViewAppResumedCount;
            set => SetProperty(ref _debugViewAppResumedCount, value);
        }

        public string DebugViewJsonResultsText
        {
            get => _debugViewJsonResultsText;
            set => SetProperty(ref _debugViewJsonResultsText, value);
        }

        public int DebugViewTabRestartCount
        {
            get => _debugViewTabRestartCount;
            set => SetProperty(ref _debugViewTabRestartCount, value);
        }

        public string DebugViewUpdateTimeRemaining
        {
            get => _debugViewUpdateTimeRemaining;
            set => SetProperty(ref _debugViewUpdateTimeRemaining, value);
        }

        public SnowEmergencyStatusType EmergencyStatus
        {
            get => emergencyStatus;
            set => SetProperty(ref emergencyStatus, value);
        }

        public string FullScreenButtonText
        {
            get => fullScreenButtonText;
            set => SetProperty(ref fullScreenButtonText, value);
        }

        public string FullScreenButtonUrl
        {
            get => fullScreenButtonUrl;
            set => SetProperty(ref fullScreenButtonUrl, value);
        }

        public DateTime FullScreenDateTime
        {
            get => fullScreenDateTime;

            set
            {
                SetProperty(ref fullScreenDateTime, value);
                // The formatted text depends on this value, so bindings to it are told to refresh
                // as well.
                OnPropertyChanged(nameof(FullScreenDateTimeFormatted));
            }
        }

        public string FullScreenDateTimeFormatted
        {
            get => $"{AppResources.GeneralTextLastUpdated} {FullScreenDateTime.ToString(DateTimeFormat)}";
        }

        public string FullScreenDescription
        {
            get => fullScreenDescription;
            set => SetProperty(ref fullScreenDescription, value);
        }

        public string FullScreenTitle
        {
            get => fullScreenTitle;
            set => SetProperty(ref fullScreenTitle, value);
        }

        public HomeViewModel HomeViewModel
        {
            get { return _homeViewModel; }
            set { SetProperty(ref _homeViewModel, value); }
        }

        public bool IsAppVersionAvailable
        {
            get { return _isAppVersionAvailable; }
            set { SetProperty(ref _isAppVersionAvailable, value); }
        }

        public bool IsGettingSnowStatus {
            get { return _isGettingSnowStatus; }
            set { SetProperty(ref _isGettingSnowStatus, value); }
        }

        public bool IsTimerEnabled
        {
            get { return _isTimerEnabled; }
            private set { SetProperty(ref _isTimerEnabled, value); }
        }

        public bool IsTimerRunning
        {
            get { return _isTimerRunning; }
            private set { SetProperty(ref _isTimerRunning, value); }
        }

        /// <summary>
        /// Derived from PushNotification; the PushNotification setter raises the change for this
        /// property and for the two text properties below.
        /// </summary>
        public bool IsVisibleOverlay { get { return PushNotification != null; } }

        public bool IsVisibleDebugView
        {
            get { return _isVisibleDebugView; }
            set { SetProperty(ref _isVisibleDebugView, value); }
        }

        public bool IsSnowStatusFullScreen
        {
            get => isSnowStatusFullScreen;
            set => SetProperty(ref isSnowStatusFullScreen, value);
        }

        public MapViewModel MapViewModel
        {
            get { return _mapViewModel; }
            set { SetProperty(ref _mapViewModel, value); }
        }

        /// <summary>
        /// Replaced by each successful fetch; SetTitlesAndDescriptions reads it to pick the notice
        /// to show.
        /// </summary>
        public List<Notice> Notices { get; set; }

        public PushNotification PushNotification
        {
            get
            {
                return pushNotification;
            }

            set
            {
                SetProperty(ref pushNotification, value);
                this.RaisePropertyChangedForPushProperties();
            }
        }

        public string PushNotificationDescription { get { return PushNotification == null ? string.Empty : PushNotification.Description; } }

        public string PushNotificationTitle { get { return PushNotification == null ? string.Empty : PushNotification.Title; } }

        public SettingsViewModel SettingsViewModel
        {
            get { return _settingsViewModel; }
            set { SetProperty(ref _settingsViewModel, value); }
        }

        public string SnowStatusViewTitle
        {
            get => snowStatusViewTitle;
            set => SetProperty(ref snowStatusViewTitle, value);
        }

        #endregion


        #region Commands

        /// <summary>
        /// Appearing only starts the timer, which returns at once if the loop is already enabled.
        /// </summary>
        private void OnAppearing()
        {
            this.StartUpdateTimer();
        }

        private void OnDisappearing()
        {
        }

        #endregion

        #region Methods

        private async Task CheckForAppUpdates()
        {
            try
            {
                // If either call fails, the rest is skipped and IsAppVersionAvailable keeps its
                // previous value.
                AppVersionLatestAvailable = await _formsService.GetLatestAppStoreVersion();
                var isAppCurrent = await _formsService.GetIsUsingLatestVersion();
                IsAppVersionAvailable = !isAppCurrent;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private async Task CheckForSnowUpdatesAsync()
        {
            // Bridges the main-thread callback back to the awaiting timer loop. The loop waits
            // here until the callback sets a result, and every path sets one: a skipped check, a
            // success or an error.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            CheckForSnowUpdates(taskCompletionSource);

            await taskCompletionSource.Task;
        }

        private void CheckForSnowUpdates(TaskCompletionSource<bool> taskCompletionSource) 
        {
            // The interval check and every property write below run inside this main-thread
            // callback.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var shouldCheckForSnowUpdates = this.GetShouldCheckForSnowUpdates();

                if (!shouldCheckForSnowUpdates)
                {
                    // A skipped check still completes the task, so RunTimerLoop can go back to its
                    // countdown.
                    taskCompletionSource.SetResult(false);
                    this.IsGettingSnowStatus = false;
                    return;
                }

                this.IsGettingSnowStatus = true;

                var result = true;

                try
                {
                    var url = UrlHelper.SnowStatusUrl;
                    var notices = await App.WebService.GetNotices(url);

                    // A null result sets Unknown with an empty list. SetTitlesAndDescriptions then
                    // returns early with the unknown-status texts and does not read the list.
                    if (notices == null)
                    {
                        this.Notices = new List<Notice>();
                        this.EmergencyStatus = SnowEmergencyStatusType.Unknown;
                    }
                    else
                    {
                        this.Notices = notices;
                        this.EmergencyStatus = this.GetSnowEmergencyStatusType(this.Notices);
                    }

                    // The status name is saved and broadcast before the texts are set, so
                    // listeners get it even if the next step throws.
                    Preferences.Set(SettingsHelper.SnowStatus, this.EmergencyStatus.ToString());
                    var message = new SnowStatusUpdatedMessage(this.EmergencyStatus);
                    _messagePubSubService.SendSnowStatusUpdatedMessage(message);
                    this.SetTitlesAndDescriptions();
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                    result = false;
                }
                finally
                {
                    // Runs on both success and error, so the busy flag is cleared and the waiting
                    // loop is released either way.
                    this.IsGettingSnowStatus = false;
                    taskCompletionSource.SetResult(result);
                }
            });
        }

        /// <summary>
        /// Called on every CurrentTab assignment. While the loop is enabled this does nothing;
        /// otherwise the restart is counted for the debug view and the timer starts again.
        /// </summary>
        private void CheckShouldRestartTimerLoop()
        {
            if (this.IsTimerEnabled)
            {
                return;
            }

            this.DebugViewTabRestartCount++;
            this.StartUpdateTimer();
        }

        private void ClearPushNotificationInfo()
        {
            this.PushNotification = null;
        }

        private bool GetHasSnowStatusIntervalBeenMet()
        {
            // Parses the last fetch time written by GetShouldCheckForSnowUpdates, using the same
            // format and the same en-US culture that wrote it. The round trip therefore does not
            // depend on the device language.
            var success = DateTime.TryParseExact(
                 Preferences.Get(SettingsHelper.LastUpdatedSnowStatus, string.Empty),
                 DateTimeFormat,
                 new CultureInfo("en-US"),
                 DateTimeStyles.AssumeLocal,
                 out var lastUpdatedDate
             );

            // Stored text that does not parse counts as the interval being met, so the caller
            // fetches.
            if (!success) return true;

            // Example: a fetch at 10:00:45 is stored as 10:00, so this returns true from 10:01:00,
            // 15 s later.
            return DateTime.Now >= lastUpdatedDate.AddSeconds(CheckSnowStatusTotalTimeInSeconds);
        }

        /// <summary>
        /// Decides whether this tick fetches, and when it does, records now as the last fetch time.
        /// Tests run in order: a missing key (first run) fetches at once, a fetch in progress
        /// skips, and otherwise the one-minute interval decides.
        /// </summary>
        private bool GetShouldCheckForSnowUpdates()
        {
            if (!Preferences.ContainsKey(SettingsHelper.LastUpdatedSnowStatus))
            {
                Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, "");

                return true;
            }

            if (IsGettingSnowStatus)
            {
                return false;
            }

            if (this.GetHasSnowStatusIntervalBeenMet())
            {
                // The time is written before the fetch starts, so a failed fetch still waits a
                // full interval before the next attempt.
                Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, DateTime.Now.ToString(DateTimeFormat, new CultureInfo("en-US")));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the notice list to a status. No notices gives NoEmergency and exactly one gives
        /// ParkingRestrictions. With more than one, no active notice means NoEmergency. Otherwise
        /// fixed positions carry the emergency days: index 1 is day 1, index 2 is day 2, index 3's
        /// active flag marks day 2 as completed, and index 4 is day 3.
        /// </summary>
        private SnowEmergencyStatusType GetSnowEmergencyStatusType(List<Notice> notices)
        {
            if (Is.NullOrEmpty(notices))
            {
                return SnowEmergencyStatusType.NoEmergency;
            }

            if (notices.Count == 1)
            {
                return SnowEmergencyStatusType.ParkingRestrictions;
            }

            var activeNotice = notices.Where(n => n.IsActive).FirstOrDefault();

            if (activeNotice == null)
            {
                return SnowEmergencyStatusType.NoEmergency;
            }

            var startDay1 = notices[1].PublishDate;
            var endDay1 = notices[1].ExpireDate;

            var startDay2 = notices[2].PublishDate;
            var endDay2 = notices[2].ExpireDate;

            var startDay3 = notices[4].PublishDate;
            var endDay3 = notices[4].ExpireDate;

            var now = DateTime.Now;

            // The tests run in order and the first match wins. Example: with day 1 starting at
            // 21:00 and now at 18:00, the result is SnowEmergencyDeclared.
            if (now < startDay1) return SnowEmergencyStatusType.SnowEmergencyDeclared;

            if (now >= startDay1 && now < endDay1) return SnowEmergencyStatusType.SnowEmergencyDay1;

            if (now >= startDay2 && now < endDay2) return SnowEmergencyStatusType.SnowEmergencyDay2;

            // Checked after the day 2 window and before the day 3 window, so an active index 3
            // notice outranks day 3.
            if (notices[3].IsActive) return SnowEmergencyStatusType.SnowEmergencyDay2Completed;

            if (now >= startDay3 && now < endDay3) return SnowEmergencyStatusType.SnowEmergencyDay3;

            // Past every window, with the index 3 notice inactive, the status falls back to
            // NoEmergency even though some notice is active.
            return SnowEmergencyStatusType.NoEmergency;
        }

        private void InitCommands()
        {
            // Both tab commands also close the full-screen status view.
            this.GoHomeCommand = new Command(() =>
            {
                this.CurrentTab = TabType.Home;
                this.HideFullScreenSnowStatusCommand.Execute(null);
            });

            this.GoToMapCommand = new Command(() =>
            {
                this.CurrentTab = TabType.Map;
                this.HideFullScreenSnowStatusCommand.Execute(null);
            });

            // The command parameter is turned into text and opened as a URL; the home and settings
            // view models share this same command.
            this.GoToUrlCommand = new Command((obj) => UrlHelper.GoToUrl(obj.ToString()));

            // The show and hide commands queue their flag writes on the main thread instead of
            // changing the bound properties directly.
            this.HideFullScreenSnowStatusCommand = new Command(() => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => this.IsSnowStatusFullScreen = false));

            this.HideOverlayViewCommand = new Command(() => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => this.ClearPushNotificationInfo()));

            this.OnAppearingCommand = new Command(() => this.OnAppearing());

            this.OnDisappearingCommand = new Command(() => this.OnDisappearing());

            this.ShowFullScreenSnowStatusCommand = new Command(() => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => this.IsSnowStatusFullScreen = true));
        }

        private void InitCurrentTab()
        {
            // Assigning Startup first passes it to the child view models and starts the timer. The
            // saved choice then picks Map or Home, and it defaults to Home when unset.
            this.CurrentTab = TabType.Startup;

            var shouldStartOnMapTab = Preferences.Get(SettingsHelper.ShouldAppStartOnMapTab, false);

            this.CurrentTab = shouldStartOnMapTab ? TabType.Map : TabType.Home;
        }

        private void ProcessPushNotificationReceivedMessage(PushNotificationReceivedMessage message)
        {
            // Push messages are ignored unless push is enabled in settings; the setting defaults
            // to off.
            var pushNotificationsEnabled = Preferences.Get(SettingsHelper.IsPushEnabled, false);

            if (!pushNotificationsEnabled) return;

            this.SetPushNotificationInfo(message);

            // Stops the loop and clears its stored fetch time, then waits one 500 ms tick so the
            // old loop can see the disabled flag and end. After that the timer starts again.
            Task.Run(async () =>
            {
                this.StopTimerClearData();
                await Task.Delay(CheckSnowStatusTimerDelayIntervalInMS);
                this.StartUpdateTimer();
            }).ConfigureAwait(false);
        }

        private void RaisePropertyChangedForPushProperties()
        {
            OnPropertyChanged(nameof(IsVisibleOverlay));
            OnPropertyChanged(nameof(PushNotificationDescription));
            OnPropertyChanged(nameof(PushNotificationTitle));
        }

        /// <summary>
        /// The polling loop, run on a background task. IsTimerRunning keeps a second loop from
        /// starting while one is live, and if the timer is re-enabled before the old loop exits,
        /// that loop simply carries on. The counter starts at 0, so the first pass checks at once;
        /// 120 ticks of 500 ms (about 60 s) then pass before the next check.
        /// </summary>
        private async Task RunTimerLoop()
        {
            if (this.IsTimerRunning) return;

            // Loop until timer is disabled
            this.IsTimerRunning = true;

            var intervalsPerSecond = 2;
            var numIntervals = CheckSnowStatusTotalTimeInSeconds * intervalsPerSecond;
            var counter = 0;

            // Read on every tick, so after StopUpdateTimer the loop exits within one 500 ms delay,
            // or once a check in progress finishes.
            while (this.IsTimerEnabled)
            {
                if (counter == 0)
                {
                    await this.CheckForSnowUpdatesAsync();
                    counter = numIntervals;
                }
                else
                {
                    counter--;
                    // ConfigureAwait(false) keeps the loop off the main thread; the fetch itself
                    // is sent to the main thread separately.
                    await Task.Delay(CheckSnowStatusTimerDelayIntervalInMS).ConfigureAwait(false);
                }
            }

            this.IsTimerRunning = false;
        }

        private void SetPushNotificationInfo(PushNotificationReceivedMessage message)
        {
            this.PushNotification = message.PushNotification;
        }

        /// <summary>
        /// Fills the full-screen and header texts for the current status. NoEmergency and Unknown
        /// use fixed resource texts. Any other status comes from a non-empty list, so the First
        /// fallback below always has an element to take.
        /// </summary>
        private void SetTitlesAndDescriptions()
        {
            if (this.EmergencyStatus == SnowEmergencyStatusType.NoEmergency)
            {
                this.SetTitlesAndDescriptionsForNoEmergency();
                return;
            }

            if (this.EmergencyStatus == SnowEmergencyStatusType.Unknown)
            {
                this.SetTitlesAndDescriptionsForUnknownStatus();
                return;
            }

            // A single notice gives parking restrictions whether or not it is active, so with no
            // active notice the first one is shown.
            var defaultNotice = this.Notices.Where(n => n.IsActive).FirstOrDefault() ?? this.Notices.First();

            this.FullScreenButtonText = defaultNotice.LinkText;
            this.FullScreenButtonUrl = defaultNotice.LinkUrl;
            this.FullScreenDateTime = DateTime.Now;
            this.FullScreenDescription = defaultNotice.Description;
            this.FullScreenTitle = this.SnowStatusViewTitle = defaultNotice.Title;
        }

        private void SetTitlesAndDescriptionsForNoEmergency()
        {
            this.FullScreenDateTime = DateTime.Now;
            this.FullScreenDescription = AppResources.SnowStatusViewDefaultNoSnowEmergencyDescription;
            this.FullScreenTitle = AppResources.SnowStatusViewDefaultNoSnowEmergencyTitle;
            this.SnowStatusViewTitle = AppResources.SnowStatusViewDefaultNoSnowEmergencyTitle;
            this.FullScreenButtonText = AppResources.SnowStatusViewDefaultNoSnowEmergencyButtonText;
            this.FullScreenButtonUrl = UrlHelper.GeneralInfoParkingRules;
        }

        private void SetTitlesAndDescriptionsForUnknownStatus()
        {
            var description = AppResources.SnowStatusViewDefaultUnknownStatusDescription;
            // Literal backslash-n sequences in the resource text are turned into real line breaks.
            description = description.Replace("\\n", "\n");

            this.FullScreenDateTime = DateTime.Now;
            this.FullScreenDescription = description;
            this.FullScreenTitle = AppResources.SnowStatusViewDefaultUnknownStatusTitle;
            this.SnowStatusViewTitle = AppResources.SnowStatusViewDefaultUnknownStatusTitle;
            this.FullScreenButtonText = AppResources.SnowStatusViewDefaultUnknownStatusButtonText;
            this.FullScreenButtonUrl = UrlHelper.SnowStatusUnknownCallUs;
        }

        private void StopTimerClearData()
        {
            // Runs on the main thread and clears the full-screen and busy flags. The extra
            // OnPropertyChanged calls raise the change even when a flag was already false.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.StopUpdateTimer();

                Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, "");
                this.IsSnowStatusFullScreen = false;
                OnPropertyChanged(nameof(IsSnowStatusFullScreen));
                this.IsGettingSnowStatus = false;
                OnPropertyChanged(nameof(IsGettingSnowStatus));
            });
        }
        private void StartUpdateTimer()
        {
            // Enabling happens on the main thread, and the flag check makes repeated starts do
            // nothing, so only the first one launches RunTimerLoop.
            _formsService.OnMainThread(() =>
            {
                if (this.IsTimerEnabled) return;

                this.IsTimerEnabled = true;

                Task.Run(async () =>
                {
                    await this.RunTimerLoop();
                });
            });
        }

        private void StopUpdateTimer()
        {
            this.IsTimerEnabled = false;
        }

        private void SubscribeToAppLifeCycleMessages()
        {
            // Life-cycle handling runs on the main thread. Resume and start begin polling, sleep
            // stops it and clears the stored fetch time, and the debug counters record resumes and
            // backgrounding.
            _messagePubSubService.Subscribe<AppLifeCycleMessage>(this, (message) =>
            {
                this._formsService.OnMainThread(() =>
                {
                    if (message.AppLifeCycleType == AppLifeCycleType.OnResume)
                    {
                        this.DebugViewAppResumedCount += 1;
                        this.StartUpdateTimer();
                    }
                    else if (message.AppLifeCycleType == AppLifeCycleType.OnSleep)
                    {
                        this.DebugViewAppBackgroundedCount += 1;
                        this.StopTimerClearData();
                    }
                    else if (message.AppLifeCycleType == AppLifeCycleType.OnStart)
                    {
                        this.StartUpdateTimer();
                    }
                });
            });
        }

        private void SubscribeToMessages()
        {
            this.SubscribeToAppLifeCycleMessages();
            this.SubscribeToTabChangeMessages();
            this.SubscribeToPushNotificationReceivedMessages();
        }

        private void SubscribeToPushNotificationReceivedMessages()
        {
            _messagePubSubService.Subscribe<PushNotificationReceivedMessage>(this, (message) =>
            {
                MainThread.BeginInvokeOnMainThread(
                    () => this.ProcessPushNotificationReceivedMessage(message)
                    );
            });
        }

        private void SubscribeToTabChangeMessages()
        {
            _messagePubSubService.Subscribe<NavigateToMessage>(this, (message) =>
            {
                // Only ActiveTabChanged matters here. An unchanged tab is skipped, so the child
                // sync and the timer check do not run again.
                if (message.MessageType == NavigateToMessageType.ActiveTabChanged)
                {
                    if (this.CurrentTab == message.TabType)
                    {
                        return;
                    }

                    this.CurrentTab = message.TabType;
                }
            });
        }

        #endregion
    }
}
