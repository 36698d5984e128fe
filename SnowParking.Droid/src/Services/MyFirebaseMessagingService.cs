/*
 * Receives Firebase Cloud Messaging tokens and messages and registers each token with an Azure
 * Notification Hub. Two paths do the same registration: static Manual methods that work from the
 * application context, and the OnNewToken override that works from the service instance. Both
 * check the IsPushEnabled preference first, store the resulting registration id, and publish a
 * shortened summary through the shared pub/sub service. Incoming notifications are forwarded to
 * the app as an in-app message and then shown as a system notification. Every failure is caught
 * and logged rather than thrown.
 */
using Android.App;
using Android.Content;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;
using Microsoft.AppCenter.Analytics;
using SnowParking.Models;
using SnowParking.Services;
using System;
using System.Linq;
using Xamarin.Essentials;

using System.Collections;
using System.Collections.Generic;
using WindowsAzure.Messaging.NotificationHubs;
using SnowParking.Helpers;

namespace SnowParking.Droid.Services
{
    /// <summary>
    /// The explicit Java name and the MESSAGING_EVENT intent filter let Firebase find this service
    /// and deliver tokens and messages to it.
    /// </summary>
    [Service(Name = "gov.telderex.snowrules.MyFirebaseMessagingService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        // Resolved lazily from App.AppContainer on first access and then cached for all static and
        // instance calls.
        private static IMessagePubSubService _messagePubSubService;
        public static IMessagePubSubService MessagePubSubService
        {
            get
            {
                if (_messagePubSubService is null)
                {
                    _messagePubSubService = (IMessagePubSubService)App.AppContainer.GetService(typeof(IMessagePubSubService));
                }

                return _messagePubSubService;
            }
        }

        // Item1 is the hub name and Item2 the connection string, always the production pair.
        public static Tuple<string, string> GetHubNameHubConnectionStringTupleManual()
        {
            return new Tuple<string, string>(Constants.NotificationHubNameProd, Constants.ListenConnectionStringProd);
        }
        // Builds a shortened, display-only summary, so errors from short inputs are logged, not
        // rethrown.
        public static void PublishTokenReceivedMessage(Tuple<string, string> hubInfo, string registrationId, string token)
        {
            try
            {
                // Keeps the first four characters and the four that end one before the last; for
                // "abcdefghij" this gives "abcd...fghi". A token shorter than five characters
                // throws here.
                string tokenString = token.Substring(0, 4) + "..." + token.Substring(token.Length - 5, 4);
                string hubNameString = hubInfo.Item1;
                // Keeps only the first 37 characters of the connection string, so the key never
                // appears in the message; a shorter string throws.
                string connectionString = hubInfo.Item2.Remove(37, hubInfo.Item2.Length - 37) + "...";
                string messageString = $"Token: {tokenString}\n{hubNameString}\n{connectionString}\nRegistration Id: {registrationId}";

                PushNotificationTokenReceivedMessage message = new PushNotificationTokenReceivedMessage(messageString);
                MessagePubSubService.SendPushNotificationTokenReceivedMessage(message);
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
            }
        }
        public static void RegisterTokenManual(string token)
        {
            // With push off, the stored token and registration id are cleared to empty strings and
            // the hub is not contacted.
            if (Preferences.Get(SettingsHelper.IsPushEnabled, false) == false)
            {
                Preferences.Set(SettingsHelper.PushToken, "");
                Preferences.Set(SettingsHelper.PushRegistrationId, "");
                return;
            }

            Log.Debug(TAG, "Manual FCM token: " + token);

            SendRegistrationToServerManual(token);
        }
        public static void SendRegistrationToServerManual(string token)
        {
            try
            {
                var hubInfo = GetHubNameHubConnectionStringTupleManual();

                // A static method has no service instance, so the application context is passed
                // where SendRegistrationToServer passes this.
                var hub = new WindowsAzure.Messaging.NotificationHub(hubInfo.Item1, hubInfo.Item2, Android.App.Application.Context);
                // The registration is made with no tags.
                var tags = new List<string>() { };

                // Register
                var registrationId = hub.Register(token, tags.ToArray()).RegistrationId;
                // Stored only after Register returns; if it throws, the previous registration id
                // is kept and the error is logged.
                Preferences.Set(SettingsHelper.PushRegistrationId, registrationId);

                PublishTokenReceivedMessage(hubInfo, registrationId, token);

                Log.Debug(TAG, "Successful registration of ID " + registrationId + "");
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
            }
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // While push is disabled, incoming messages are dropped without any in-app or system
            // notification.
            if (Preferences.Get(SettingsHelper.IsPushEnabled, false) == false) { return; }

            try
            {
                var notification = message.GetNotification();
                // Data-only messages carry no notification payload and are ignored.
                if (notification is null)
                {
                    return;
                }

                var pushMessage = new PushNotification()
                {
                    Title = notification.Title,
                    Description = notification.Body                   
                };
                var eventMessage = new PushNotificationReceivedMessage(pushMessage);
                MessagePubSubService.SendPushNotificationReceivedMessage(eventMessage);

                // The in-app message is published first, so listeners see it even if building the
                // system notification fails.
                SendNotification(notification.Title, notification.Body);
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);

                // On any failure, listeners still get a generic error entry in place of the
                // received content.
                var pushMessage = new PushNotification()
                {
                    Title = "Error",
                    Description = "Whoops. There was an error processing the push notification message that was just received."
                };
                var eventMessage = new PushNotificationReceivedMessage(pushMessage);
                MessagePubSubService.SendPushNotificationReceivedMessage(eventMessage);
            }
        }
        // Firebase calls this when a token is issued or refreshed; it applies the same
        // push-enabled gate as RegisterTokenManual.
        public override void OnNewToken(string token)
        {
            if (Preferences.Get(SettingsHelper.IsPushEnabled, false) == false)
            {
                Preferences.Set(SettingsHelper.PushToken, "");
                Preferences.Set(SettingsHelper.PushRegistrationId, "");
                return;
            }

            Log.Debug(TAG, "FCM token: " + token);

            SendRegistrationToServer(token);
        }
        private Tuple<string, string> GetHubNameHubConnectionStringTuple()
        {
            return new Tuple<string, string>(Constants.NotificationHubNameProd, Constants.ListenConnectionStringProd);
        }
        // Returns an empty string when the key is absent or reading it throws; keys are compared
        // with ordinal string equality.
        private string GetStringFromData(IDictionary<string, string> data, string key)
        {
            var value = string.Empty;

            try
            {
                var stringKey = data.Keys.FirstOrDefault(obj => string.Equals(obj, key));
                if (stringKey == null)
                {
                    return value;
                }

                value = data[key].ToString();
            }
            catch (Exception e)
            {
                LogHelper.LogError(e, "Error parsing push notification data");
            }

            return value;
        }
        private void SendNotification(string title, string description)
        {
            // Checked again here because this method only builds and posts the notification.
            if (Preferences.Get(SettingsHelper.IsPushEnabled, false) == false) { return; }

            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity to the front and closes activities above it
            // instead of stacking another copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            // OneShot means the pending intent can be used once, so a tap opens the app one time.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            // CHANNEL_ID must name an existing notification channel for the notification to appear
            // on Android 8 and later.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.icon_appicon)
                .SetContentTitle(title)
                .SetContentText(description)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);
            // The same fixed id is used for every notification, so each new one replaces the one
            // still shown.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
        private void SendRegistrationToServer(string token)
        {
            try
            {
                var hubInfo = GetHubNameHubConnectionStringTuple();

                // Passing this uses the service as the Android context for the hub client.
                var hub = new WindowsAzure.Messaging.NotificationHub(hubInfo.Item1, hubInfo.Item2, this);
                var tags = new List<string>() { };
                
                // Register
                var registrationId = hub.Register(token, tags.ToArray()).RegistrationId;
                Preferences.Set(SettingsHelper.PushRegistrationId, registrationId);

                PublishTokenReceivedMessage(hubInfo, registrationId, token);

                Log.Debug(TAG, "Successful registration of ID " + registrationId + "");
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
            }
        }
    }

    /// <summary>
    /// Implements the notification hub listener callback by writing the message body to the
    /// console.
    /// </summary>
    public class AzureListener : Java.Lang.Object, INotificationListener
    {
        public void OnPushNotificationReceived(Android.Content.Context context, INotificationMessage message)
        {
            Console.WriteLine("Message received! " + message.Body);
        }
    }
}
