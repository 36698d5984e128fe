/*
 * Hosts the Xamarin.Forms app on Android and manages Firebase push registration around it.
 * OnCreate starts analytics and crash reporting and registers a singleton pub/sub service in
 * App.AppContainer. It then initializes Xamarin.Essentials and Forms, seeds default preferences,
 * logs launch intent extras and loads App, before subscribing to messages, asking for location
 * permission and setting up push. Push state lives in the stored preferences and in the
 * _isPushEnabled field, and settings messages from the pub/sub service switch between the register
 * and unregister paths. Firebase task results are awaited by polling IsComplete with fixed delays,
 * inside thread-pool tasks that callers never await.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Tasks;
using Android.OS;
using Android.Util;
using DryIoc;
using Firebase;
using Firebase.Messaging;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SnowParking.Services;
using SnowParking.Models;
using SnowParking.Helpers;

namespace SnowParking.Droid
{
    /// <summary>
    /// Locked to portrait, and orientation and screen-size changes are declared as handled, so
    /// those changes do not recreate the activity; it is not the launcher entry.
    /// </summary>
    [Activity(Label = "Parking Rules", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public const string TAG = "MainActivity";
        /// <summary>
        /// The same string serves as channel id and user-visible channel name; the channel is
        /// created on registration and deleted on unregistration, both only on API 26 and later.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Mirrors the push preference for this activity instance: it is set in
        /// InitPushNotifications and changed only by UpdatePushSubscription.
        /// </summary>
        bool _isPushEnabled;
        /// <summary>
        /// Stays null when App.AppContainer is null during OnCreate; SubscribeToMessages resolves
        /// it again in that case.
        /// </summary>
        IMessagePubSubService _messagePubSubService;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the Forms activity picks up this toolbar layout.
            ToolbarResource = Resource.Layout.toolbar;
            AppCenter.Start("{APP_CENTER_SECRET}", typeof(Analytics), typeof(Crashes));

            // Forms flags must be set before Forms.Init is called.
            Xamarin.Forms.Forms.SetFlags("Shapes_Experimental");
            base.OnCreate(savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);

            if (App.AppContainer != null)
            {
                // Singleton reuse means every later resolve returns this same instance, including
                // the one in SubscribeToMessages.
                App.AppContainer.Register<IMessagePubSubService, MessagePubSubService>(DryIoc.Reuse.Singleton);
                _messagePubSubService = (IMessagePubSubService)App.AppContainer.GetService(typeof(IMessagePubSubService));
            }

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Runs before InitPushNotifications, so on a first launch the push key already holds
            // true and the false default passed to Preferences.Get is never used.
            InitPreferenceKeys();

            // Each non-null extra key is logged at debug level with its value read as a string;
            // nothing else here reads the extras.
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key != null)
                    {
                        var value = Intent.Extras.GetString(key);
                        Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                    }
                }
            }

            LoadApplication(new App());

            // Subscription and push setup each start background tasks, so OnCreate returns without
            // waiting for them.
            SubscribeToMessages();
            GetPermissions();
            InitPushNotifications();
        }

        void InitPushNotifications()
        {
            // The flag starts from the stored preference, so the first change from the settings
            // switch after a launch is compared with what is really registered.
            _isPushEnabled = Xamarin.Essentials.Preferences.Get(SettingsHelper.IsPushEnabled, false);

            if (_isPushEnabled)
            {
                // Firebase is initialized before the messaging instance is used. The existing
                // token is then deleted so that the following GetToken can issue a new one.
                // Registration runs whether or not the delete succeeded.
                FirebaseApp.InitializeApp(this.ApplicationContext);
                FirebaseMessaging.Instance.AutoInitEnabled = true;
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await DeleteTokenAndInstallationWithSuccessResponse();
                    RegisterForPushNotifications();
                }).ConfigureAwait(false);
            }
            else
            {
                // With push disabled, auto-init is switched off so Firebase Messaging does not
                // create a token on its own.
                FirebaseMessaging.Instance.AutoInitEnabled = false;
                FirebaseApp.InitializeApp(this.ApplicationContext);
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }
            Console.WriteLine("CreateNotificationChannel");
            var channel = new NotificationChannel(CHANNEL_ID, CHANNEL_ID, NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Polls the GetToken task every 250 ms up to 20 times, about 5 seconds in all. Example: if
        /// the task completes on the fourth check, the method returns after roughly 750 ms with
        /// IsSuccessful as the result. If it is still running when the counter hits 0, IsSuccessful
        /// is false and the method returns (false, null).
        /// </summary>
        async System.Threading.Tasks.Task<(bool success, string token)> CreateMessagingTokens()
        {
            var messagingToken = FirebaseMessaging.Instance.GetToken();
            var intervals = 20;
            var delayInMS = 250;

            var stillTrying = true;
            var success = false;
            while (stillTrying)
            {
                if (messagingToken.IsComplete
                    || intervals == 0)
                {
                    stillTrying = false;
                    success = messagingToken.IsSuccessful;
                }
                else
                {
                    intervals--;
                    await System.Threading.Tasks.Task.Delay(delayInMS);
                }
            }

            var token = success ? messagingToken.Result.ToString() : null;

            return (success, token);
        }

        /// <summary>
        /// Removes the channel on API 26 and later, then logs the name of each channel that
        /// remains, as a diagnostic.
        /// </summary>
        void DeleteNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }
            Console.WriteLine("DeleteNotificationChannel");
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.DeleteNotificationChannel(CHANNEL_ID);
            foreach (var channel in notificationManager.NotificationChannels)
            {
                Console.WriteLine($"DeleteNotificationChannel - notificationManager channels: {channel.Name}");
            }
        }

        /// <summary>
        /// Uses the same polling as CreateMessagingTokens but with 12 tries of 250 ms, about 3
        /// seconds, and returns false on timeout or failure. The result is ignored on the init path
        /// and checked only by UnregisterForPushNotifications.
        /// </summary>
        async Task<bool> DeleteTokenAndInstallationWithSuccessResponse()
        {
            Android.Gms.Tasks.Task deleteTask = FirebaseMessaging.Instance?.DeleteToken();
            var intervals = 12;
            var delayInMS = 250;

            var stillTrying = true;
            var success = false;
            while (stillTrying)
            {
                if (deleteTask.IsComplete
                    || intervals == 0)
                {
                    stillTrying = false;
                    success = deleteTask.IsSuccessful;
                }
                else
                {
                    intervals--;
                    await System.Threading.Tasks.Task.Delay(delayInMS);
                }
            }
            return success;
        }

        /// <summary>
        /// Any status other than Granted, such as Denied or Unknown, leads to a permission request.
        /// </summary>
        private bool GetShouldAskPermission(Xamarin.Essentials.PermissionStatus status)
        {
            if (status == Xamarin.Essentials.PermissionStatus.Granted)
            {
                return false;
            }

            return true;
        }

        private void GetPermissions()
        {
            // The check is queued to run on the main thread, so GetPermissions returns before the
            // user answers.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                if (GetShouldAskPermission(status))
                {
                    await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                }
            });
        }

        /// <summary>
        /// Opens the general system settings screen; it is reached only through
        /// GoToDeviceSettingsMessage.
        /// </summary>
        private void GoToDeviceSettings()
        {
            StartActivity(new Intent(Android.Provider.Settings.ActionSettings));
        }

        /// <summary>
        /// Writes defaults only for missing keys, so stored user choices survive restarts: push is
        /// enabled, and the token and registration id are empty strings.
        /// </summary>
        public void InitPreferenceKeys()
        {
            if (!Xamarin.Essentials.Preferences.ContainsKey(SettingsHelper.IsPushEnabled))
            {
                Xamarin.Essentials.Preferences.Set(SettingsHelper.IsPushEnabled, true);
            }

            if (!Xamarin.Essentials.Preferences.ContainsKey(SettingsHelper.PushToken))
            {
                Xamarin.Essentials.Preferences.Set(SettingsHelper.PushToken, string.Empty);
            }

            if (!Xamarin.Essentials.Preferences.ContainsKey(SettingsHelper.PushRegistrationId))
            {
                Xamarin.Essentials.Preferences.Set(SettingsHelper.PushRegistrationId, string.Empty);
            }
        }

        /// <summary>
        /// A resolvable Play Services problem is only logged, while an unresolvable one also
        /// finishes the activity; both cases return false.
        /// </summary>
        bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Console.WriteLine(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Console.WriteLine("This device is not supported.");
                    Finish();
                }
                return false;
            }

            Console.WriteLine("Google Play Services is available.");
            return true;
        }

        void RegisterForPushNotifications()
        {
            try
            {
                // Re-reads the stored preference, so a call made while push is off does nothing.
                if (!Xamarin.Essentials.Preferences.Get(SettingsHelper.IsPushEnabled, false))
                {
                    return;
                }
                IsPlayServicesAvailable();

                CreateNotificationChannel();

                // Exceptions thrown inside this task do not reach the surrounding catch, which
                // covers only the synchronous steps above.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var tokenData = await CreateMessagingTokens();
                    if (tokenData.success)
                    {
                        // Stored first and then passed on for registration; when the token fetch
                        // fails, nothing is written and the previously stored token stays.
                        Xamarin.Essentials.Preferences.Set(SettingsHelper.PushToken, tokenData.token);
                        Services.MyFirebaseMessagingService.RegisterTokenManual(tokenData.token);
                    }

                }).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        void SubscribeToMessages()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                // Waits a fixed 2 seconds before subscribing, and resolves the service here if
                // OnCreate could not.
                await System.Threading.Tasks.Task.Delay(2000);
                if (_messagePubSubService == null)
                {
                    _messagePubSubService = (IMessagePubSubService)App.AppContainer.GetService(typeof(IMessagePubSubService));
                }

                // Both handlers are registered with this activity as the subscriber.
                _messagePubSubService.Subscribe<GoToDeviceSettingsMessage>(this, (obj) =>
                {
                    GoToDeviceSettings();
                });

                _messagePubSubService.Subscribe<PushNotificationSubscriptionMessage>(this, (msg) =>
                {
                    UpdatePushSubscription(msg.IsEnabled);
                });
            }).ConfigureAwait(false);
        }

        void UnregisterForPushNotifications()
        {
            // The channel is removed at once. The stored token and registration id are cleared,
            // and an empty-token message is published, only if the delete finishes successfully
            // within about 3 seconds.
            DeleteNotificationChannel();
            System.Threading.Tasks.Task.Run(async () =>
            {
                var deleteSuccess = await DeleteTokenAndInstallationWithSuccessResponse();
                if (deleteSuccess)
                {
                    Xamarin.Essentials.Preferences.Set(SettingsHelper.PushRegistrationId, string.Empty);
                    Xamarin.Essentials.Preferences.Set(SettingsHelper.PushToken, string.Empty);
                    _messagePubSubService.SendPushNotificationTokenReceivedMessage(new PushNotificationTokenReceivedMessage(""));
                }
            }).ConfigureAwait(false);
        }

        void UpdatePushSubscription(bool isEnabled)
        {
            // Compares against the in-memory flag, which starts from the stored preference at
            // launch, so a message that repeats the current state is ignored.
            if (_isPushEnabled == isEnabled)
            {
                return;
            }

            // The flag is updated before either path starts, so a repeat of the same request
            // arriving during slow work is dropped. Example: stored true, a false message sets the
            // flag to false and unregisters, and a second false message then returns early.
            if (isEnabled)
            {
                _isPushEnabled = isEnabled;
                RegisterForPushNotifications();
            }
            else if (!isEnabled)
            {
                _isPushEnabled = isEnabled;
                UnregisterForPushNotifications();
            }
        }
    }
}
