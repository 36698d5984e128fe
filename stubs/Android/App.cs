// Stand-in for Mono.Android (the Android OS): activities and their lifecycle, services, the
// notification manager and the attributes the app's Android head uses. ActivityThread is the part
// of the system that the phone's host drives: it starts activities, sends the app to sleep and back,
// and hands Firebase messages to the app's messaging service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }

        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Only marks the activity as finishing, with no callback. On Android, finishing a resumed
        /// activity goes on to call OnPause, OnStop and OnDestroy.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
        }

        /// <summary>
        /// Empty here. On Android, an override that does not call base.OnCreate throws
        /// SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformPause() => OnPause();

        internal void PerformResume() => OnResume();
    }

    public class Service : Context
    {
    }

    public static class ActivityThread
    {
        private static readonly List<Activity> activities = new List<Activity>();

        /// <summary>
        /// The last started activity that has not finished.
        /// </summary>
        public static Activity ForegroundActivity => activities.LastOrDefault(a => !a.IsFinishing);

        /// <summary>
        /// The app's launcher: the activity marked MainLauncher in the app's assembly.
        /// </summary>
        public static Type FindLauncher(Assembly appAssembly)
        {
            return appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>
        /// Creates the intent's activity and runs it to the resumed state. Call on the main thread.
        /// </summary>
        public static void Launch(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                Console.WriteLine(intent.Action == Android.Provider.Settings.ActionSettings ? "[settings] opened" : $"[system] {intent.Action}");
                return;
            }

            // Here OnCreate then OnResume run on the caller's thread, with no OnStart, and the
            // activity in front is not paused. Android pauses that activity first and calls
            // OnStart between create and resume.
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activities.RemoveAll(a => a.IsFinishing);
            activities.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing) activity.PerformResume();
        }

        /// <summary>
        /// The user leaves the app (the screen sleeps).
        /// </summary>
        public static void Pause()
        {
            ForegroundActivity?.PerformPause();
        }

        /// <summary>
        /// The user comes back to the app.
        /// </summary>
        public static void Resume()
        {
            ForegroundActivity?.PerformResume();
        }

        /// <summary>
        /// Firebase delivers a message: the app's messaging service (the FirebaseMessagingService
        /// with the MESSAGING_EVENT intent filter) receives it, off the main thread.
        /// </summary>
        public static System.Threading.Tasks.Task DeliverMessage(Assembly appAssembly, RemoteMessage message)
        {
            var serviceType = appAssembly.GetTypes().Single(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            var service = (FirebaseMessagingService)Activator.CreateInstance(serviceType);
            return System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(message));
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    public class Notification
    {
        internal Notification(string channelId, string title, string text)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
        }

        public string ChannelId { get; }

        public string Title { get; }

        public string Text { get; }
    }

    public class NotificationManager
    {
        private readonly List<NotificationChannel> channels = new List<NotificationChannel>();

        internal static NotificationManager Device { get; } = new NotificationManager();

        public IList<NotificationChannel> NotificationChannels
        {
            get { lock (channels) return channels.ToList(); }
        }

        /// <summary>
        /// As on Android, an existing channel keeps its settings.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                if (channels.All(c => c.Id != channel.Id)) channels.Add(channel);
            }
        }

        public void DeleteNotificationChannel(string channelId)
        {
            lock (channels) channels.RemoveAll(c => c.Id == channelId);
        }

        /// <summary>
        /// Posts the notification; on Android 8 and later one whose channel does not exist is
        /// dropped.
        /// </summary>
        internal void Notify(int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && NotificationChannels.All(c => c.Id != notification.ChannelId))
            {
                Console.Error.WriteLine($"[notification] dropped: no channel {notification.ChannelId}");
                return;
            }
            // The id is ignored here. On Android, posting with the id of a notification already
            // shown replaces it.
            Console.WriteLine($"[notification] {notification.Title}: {notification.Text}");
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        private PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Context and requestCode are ignored and a new PendingIntent is always made. Android
        /// returns the existing one for an equal intent and request code.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public class NotificationCompat
    {
        public class Builder
        {
            private readonly string channelId;
            private string title;
            private string text;

            public Builder(Context context, string channelId)
            {
                this.channelId = channelId;
            }

            public int SmallIcon { get; private set; }

            public bool AutoCancel { get; private set; }

            public PendingIntent ContentIntent { get; private set; }

            public Builder SetSmallIcon(int icon) { SmallIcon = icon; return this; }

            public Builder SetContentTitle(string title) { this.title = title; return this; }

            public Builder SetContentText(string text) { this.text = text; return this; }

            public Builder SetAutoCancel(bool autoCancel) { AutoCancel = autoCancel; return this; }

            public Builder SetContentIntent(PendingIntent intent) { ContentIntent = intent; return this; }

            /// <summary>
            /// The small icon, auto-cancel and content intent stay on the builder and are not
            /// passed to the notification. On Android, posting a notification with no small icon
            /// throws.
            /// </summary>
            public Notification Build() => new Notification(channelId, title, text);
        }
    }

    public class NotificationManagerCompat
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification)
        {
            NotificationManager.Device.Notify(id, notification);
        }
    }
}
