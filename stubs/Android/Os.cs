// Stand-in for Mono.Android (the Android OS): the main loop, bundles, intents, activities and
// services as far as the app's Android head uses them, run in one process on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main thread's message loop. It is the thread's SynchronizationContext, so awaits on the
    /// main thread come back to it.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly Stopwatch sinceLastWork = Stopwatch.StartNew();

        private Looper()
        {
            thread = Thread.CurrentThread;
        }

        public static Looper MainLooper { get; private set; }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Makes the calling thread the main thread.
        /// </summary>
        public static Looper Prepare()
        {
            MainLooper = new Looper();
            SetSynchronizationContext(MainLooper);
            return MainLooper;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            queue.Add(() => callback(state));
        }

        /// <summary>
        /// Runs at once on the main thread; from another thread it waits until the loop has run it.
        /// </summary>
        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrentThread)
            {
                callback(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { callback(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs queued work until the loop has been idle for the given time, or the limit passes.
        /// </summary>
        public void RunUntilIdle(TimeSpan idle, TimeSpan limit)
        {
            var total = Stopwatch.StartNew();
            sinceLastWork.Restart();
            while (total.Elapsed < limit && sinceLastWork.Elapsed < idle)
            {
                RunOne(TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>
        /// Runs queued work until the condition holds or the limit passes; returns the condition.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan limit)
        {
            var total = Stopwatch.StartNew();
            while (!condition())
            {
                if (total.Elapsed >= limit) return false;
                RunOne(TimeSpan.FromMilliseconds(20));
            }
            return true;
        }

        private void RunOne(TimeSpan wait)
        {
            if (!queue.TryTake(out var action, wait)) return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // An exception on the main thread would end the app on a phone; here it is logged
                // so that the rest of the loop goes on.
                Console.Error.WriteLine($"[main-loop] {ex}");
            }
            sinceLastWork.Restart();
        }
    }

    public class Bundle
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The device runs Android 10.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The device log, written to stderr.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string format, params object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.Error.WriteLine($"D/{tag}: {message}");
            return message.Length;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; }

        public Type ComponentType { get; }

        public ActivityFlags Flags { get; private set; }

        public Android.OS.Bundle Extras { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class Context
    {
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// The notification manager is the only system service the app asks for.
        /// </summary>
        public object GetSystemService(string name)
        {
            return name == NotificationService ? Android.App.NotificationManager.Device : null;
        }

        /// <summary>
        /// Starts the activity that the intent names on the next turn of the main loop, as the
        /// system does; an intent for the device settings opens them.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Android.OS.Looper.MainLooper.Post(() => Android.App.ActivityThread.Launch(intent));
        }
    }
}
