// Stand-in for Google Play services, Firebase Cloud Messaging and Azure Notification Hubs on the
// device. Firebase hands out a token and deletes it; the notification hub can't be reached, so a
// local registry gives each registered token an id.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Android.Content;

namespace Java.Lang
{
    public class Object
    {
        private readonly object value;

        public Object()
        {
        }

        internal Object(object value)
        {
            this.value = value;
        }

        public override string ToString() => value?.ToString() ?? base.ToString();
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Play services are installed on this device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        /// <summary>
        /// Every code other than Success reads as SERVICE_MISSING in this stub, unlike Play
        /// services, which gives each error code its own name.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>
    /// A finished Play services task.
    /// </summary>
    public class Task
    {
        internal Task(bool isSuccessful, Java.Lang.Object result)
        {
            IsSuccessful = isSuccessful;
            Result = result;
        }

        /// <summary>
        /// Always true in this stub, unlike a real Play services task, which may still be running
        /// and completes later through its listeners.
        /// </summary>
        public bool IsComplete => true;

        public bool IsSuccessful { get; }

        public Java.Lang.Object Result { get; }
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        internal static FirebaseApp Default { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            return Default ?? (Default = new FirebaseApp());
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        private readonly object sync = new object();
        private string token;

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public bool AutoInitEnabled { get; set; }

        /// <summary>
        /// The device's token, made on first request after a delete; fails while Firebase is not
        /// initialised.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken()
        {
            lock (sync)
            {
                if (FirebaseApp.Default == null) return new Android.Gms.Tasks.Task(false, null);
                if (token == null)
                {
                    var bytes = new byte[24];
                    RandomNumberGenerator.Fill(bytes);
                    token = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
                }
                return new Android.Gms.Tasks.Task(true, new Java.Lang.Object(token));
            }
        }

        public Android.Gms.Tasks.Task DeleteToken()
        {
            lock (sync)
            {
                if (FirebaseApp.Default == null) return new Android.Gms.Tasks.Task(false, null);
                token = null;
                return new Android.Gms.Tasks.Task(true, null);
            }
        }
    }

    public class RemoteMessage
    {
        private readonly Notification notification;

        /// <summary>
        /// A message with a notification payload; null title and body make a data-only message.
        /// </summary>
        public RemoteMessage(string title, string body)
        {
            notification = title == null && body == null ? null : new Notification(title, body);
        }

        public Notification GetNotification() => notification;

        public class Notification
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        internal Registration(string registrationId)
        {
            RegistrationId = registrationId;
        }

        public string RegistrationId { get; }
    }

    public class NotificationHub
    {
        private static readonly Dictionary<string, string> registry = new Dictionary<string, string>();
        private static int lastId;

        private readonly string notificationHubPath;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentException("A connection string is required.", nameof(connectionString));
            this.notificationHubPath = notificationHubPath;
        }

        /// <summary>
        /// Registers the token with the hub: a token seen before keeps its id, a new one gets the
        /// next id.
        /// </summary>
        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle)) throw new ArgumentException("A PNS handle is required.", nameof(pnsHandle));
            // The tags are ignored in this stub, whereas the real hub stores them with the
            // registration so that notifications can be sent to them.
            lock (registry)
            {
                var key = notificationHubPath + "/" + pnsHandle;
                if (!registry.TryGetValue(key, out var id))
                {
                    id = $"{++lastId:D19}";
                    registry[key] = id;
                }
                return new Registration(id);
            }
        }
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        string Body { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }
}
