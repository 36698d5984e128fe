/*
 * Backs the settings tab. It loads and saves user toggles in Preferences, shows the latest app
 * store version and the push token, and turns the push toggle into a subscription message. Stored
 * toggles are reloaded only while the Settings tab is current, so changes to CurrentTab drive
 * UpdateBoolProperties. The store version is fetched in the background at construction, and both
 * the version and the push token are assigned on the main thread.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.Models;
using SnowParking.Services;

namespace SnowParking.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Private Fields
        private IFormsService _formsService;
        private IMapService _mapService;
        private IMessagePubSubService _messagePubSubService;

        private string appVersionLatestAvailable;

        private TabType currentTab = TabType.Startup;

        private bool isPushEnabled;
        private bool shouldCallBrokenJson;
        private bool shouldPointToAzureProd = true;
        private bool shouldStartOnMap;

        private string pushToken;
        #endregion

        #region Constructors
        public SettingsViewModel(IFormsService formsService, IMapService mapService,IMessagePubSubService messagePubSubService)
        {
            _formsService = formsService;
            _mapService = mapService;
            _messagePubSubService = messagePubSubService;

            SetIsPushEnabledCommand = new Command<bool>(obj => SetIsPushEnabled(obj));
            SetStartOnMapCommand = new Command<bool>(obj => SetStartOnMap(obj));
            // Sets the App-wide flag directly instead of a property on this view model.
            SetShouldCallBrokenJson = new Command<bool>(obj => App.ShouldRunCallBrokenJson = obj);
            SetShouldRunAzureProdCommand = new Command<bool>(async obj => await SetShouldPointToAzureProd(obj));

            SetAppStoreVersion();
            SubscribeToMessages();
            // At this point the tab is still Startup, so this call returns without reading
            // Preferences. The values load once Settings becomes the current tab.
            UpdateBoolProperties();
        }
        #endregion

        #region Overridden Methods
        protected override void OnAppearing(object commandParameter)
        {
            base.OnAppearing(commandParameter);
        }
        #endregion

        #region Properties
        public string AppVersionLatestAvailable
        {
            get
            {
                return appVersionLatestAvailable;
            }
            set
            {
                SetProperty(ref appVersionLatestAvailable, value);
            }
        }

        public TabType CurrentTab
        {
            get { return currentTab; }
            set
            {
                SetProperty(ref currentTab, value);

                OnPropertyChanged(nameof(CurrentTab));
                OnPropertyChanged(nameof(IsViewVisible));

                // Reloads the stored toggles, but only does any work when the new tab is Settings.
                UpdateBoolProperties();
            }
        }

        public Command GoToUrlCommand { get; set; }

        public bool IsDebugEnabled => false;

        public bool IsPushEnabled
        {
            get
            {
                return isPushEnabled;
            }
            set
            {
                // An equal value returns before anything is stored or sent, so a repeated toggle
                // publishes no extra message.
                if (isPushEnabled == value) return;

                SetProperty(ref isPushEnabled, value);

                // The choice is saved before the subscription message goes out.
                Preferences.Set(SettingsHelper.IsPushEnabled, value);

                _messagePubSubService.SendPushNotificationSubscriptionMessage(new PushNotificationSubscriptionMessage(value));
            }
        }

        public bool IsViewVisible => currentTab == TabType.Settings;

        public string PushToken
        {
            get
            {
                return pushToken;
            }
            set
            {
                SetProperty(ref pushToken, value);
            }
        }

        public bool ShouldCallBrokenJson
        {
            get
            {
                return shouldCallBrokenJson;
            }
            set
            {
                SetProperty(ref shouldCallBrokenJson, value);
            }
        }

        public bool ShouldPointToAzureProd
        {
            get
            {
                return shouldPointToAzureProd;
            }
            set
            {
                SetProperty(ref shouldPointToAzureProd, value);
                // Writes to Preferences on every set, even when SetProperty finds the value
                // unchanged.
                Preferences.Set(SettingsHelper.ShouldPointToAzureProd, ShouldPointToAzureProd);
            }
        }

        public bool ShouldStartOnMap
        {
            get
            {
                return shouldStartOnMap;
            }
            set
            {
                SetProperty(ref shouldStartOnMap, value);
                Preferences.Set(SettingsHelper.ShouldAppStartOnMapTab, ShouldStartOnMap);
            }
        }

        public Command<bool> SetIsPushEnabledCommand { get; private set; }
        public Command<bool> SetShouldCallBrokenJson { get; private set; }
        public Command<bool> SetShouldRunAzureProdCommand { get; private set; }
        public Command<bool> SetStartOnMapCommand { get; private set; }
        #endregion

        #region Private Methods
        private void SetAppStoreVersion()
        {
            // Not awaited: the constructor returns at once, and the version appears whenever the
            // store lookup completes.
            Task.Run(async () =>
            {
                var latestVersion = await _formsService.GetLatestAppStoreVersion();

                // Assigned on the main thread so that bound views are updated from the UI thread.
                _formsService.OnMainThread(() => AppVersionLatestAvailable = latestVersion);

            }).ConfigureAwait(false);
        }

        private void SetIsPushEnabled(bool isToggled)
        {
            IsPushEnabled = isToggled;
        }

        private async Task SetShouldPointToAzureProd(bool isToggled)
        {
            await Task.Delay(0);
        }

        private void SetStartOnMap(bool isToggled)
        {
            ShouldStartOnMap = isToggled;
        }

        private void SubscribeToMessages()
        {
            _messagePubSubService.Subscribe<PushNotificationTokenReceivedMessage>(this, message =>
            {
                // Each token message overwrites PushToken on the main thread.
                _formsService.OnMainThread(() => PushToken = message.Token);
            });
        }

        private void UpdateBoolProperties()
        {
            // Settings are not refreshed while hidden; the next switch to the Settings tab loads
            // them.
            if (!IsViewVisible) return;

            ShouldStartOnMap = Preferences.Get(SettingsHelper.ShouldAppStartOnMapTab, false);

            // Raised even when the stored value matches, because SetProperty sends no notice for
            // an equal value.
            OnPropertyChanged(nameof(ShouldStartOnMap));

            // The field is set directly, so showing the stored value sends no subscription message.
            isPushEnabled = Preferences.Get(SettingsHelper.IsPushEnabled, false);

            OnPropertyChanged(nameof(IsPushEnabled));
        }
        #endregion
    }
}
