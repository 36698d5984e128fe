// Stand-in for Xamarin.Essentials, whose device APIs throw off a phone: only the members the app
// calls, doing the device's part on this machine. Preferences live in a file (the
// ESSENTIALS_PREFERENCES setting names it), so they last from one start to the next; main-thread
// calls run on the main loop that Platform.Init finds on its thread; the browser and the dialer
// print what the phone would open; the location permission is the LOCATION_PERMISSION setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static SynchronizationContext MainContext { get; private set; }

        internal static Thread MainThreadHandle { get; private set; }

        internal static Assembly AppAssembly { get; private set; }

        /// <summary>
        /// Called on the main thread with the launching activity: its thread's loop becomes the
        /// main thread, and its assembly is the installed app.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
            MainContext = SynchronizationContext.Current;
            MainThreadHandle = Thread.CurrentThread;
            AppAssembly = activity?.GetType().Assembly;
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Platform.MainThreadHandle == null || Platform.MainThreadHandle == Thread.CurrentThread;

        /// <summary>
        /// Runs at once when already on the main thread, otherwise posts to the main loop.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread || Platform.MainContext == null)
            {
                action();
                return;
            }
            Platform.MainContext.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Completes when the task the function returns completes, with its exception if it fails.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> function)
        {
            var completion = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await function();
                    completion.SetResult(true);
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            });
            return completion.Task;
        }
    }

    public static class Preferences
    {
        private static readonly object sync = new object();

        /// <summary>
        /// The ESSENTIALS_PREFERENCES setting, or a file in the user's local data folder.
        /// </summary>
        private static string FilePath =>
            Environment.GetEnvironmentVariable("ESSENTIALS_PREFERENCES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "xamarin-essentials", "preferences.tsv");

        public static bool ContainsKey(string key)
        {
            lock (sync) return Read().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (sync) return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (sync) return Read().TryGetValue(key, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (sync)
            {
                var values = Read();
                // As on the phone, a null string removes the key.
                if (value == null) values.Remove(key); else values[key] = value;
                Write(values);
            }
        }

        public static void Set(string key, bool value)
        {
            Set(key, value.ToString());
        }

        /// <summary>
        /// One key and value a line, tab-separated and escaped, so keys with spaces survive.
        /// </summary>
        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return values;

            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split('\t');
                if (parts.Length == 2) values[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
            }
            return values;
        }

        private static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, values.Select(v => Uri.EscapeDataString(v.Key) + "\t" + Uri.EscapeDataString(v.Value)));
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A common phone screen: 1080 by 1920 pixels at density 3, that is 360 by 640 units.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[browser] {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// Throws on an empty number, as the phone does.
        /// </summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Console.WriteLine($"[dialer] {number}");
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// The version of the installed app: the assembly of the activity given to Platform.Init,
        /// or the program's own before that.
        /// </summary>
        public static string VersionString
        {
            get
            {
                var version = (Platform.AppAssembly ?? Assembly.GetEntryAssembly()).GetName().Version;
                return version.ToString(version.Build >= 0 ? 3 : 2);
            }
        }
    }

    public struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// The device's setting for this permission: its variable, when set, names a
            /// PermissionStatus; without it the permission is granted.
            /// </summary>
            internal abstract string SettingName { get; }

            internal PermissionStatus Status =>
                Enum.TryParse(Environment.GetEnvironmentVariable(SettingName), true, out PermissionStatus status) ? status : PermissionStatus.Granted;
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string SettingName => "LOCATION_PERMISSION";
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(new TPermission().Status);
        }

        /// <summary>
        /// The user's answer to the prompt is what the device's setting holds.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var status = new TPermission().Status;
            Console.WriteLine($"[permission] {typeof(TPermission).Name}: {status}");
            return Task.FromResult(status);
        }
    }
}
