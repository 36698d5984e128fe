// Stand-in for Xamarin.Forms.Platform.Android: what the Android platform does for Xamarin.Forms,
// without drawing. Forms.Init sets Device.PlatformServices (dispatch onto the main loop, timers, the
// animation ticker, Android's named font sizes, RuntimePlatform "Android", the phone idiom) and the
// system resources; FormsAppCompatActivity loads the app, starts it and shows its main page.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }

        /// <summary>
        /// Call on the main thread, whose Looper becomes the Forms dispatcher.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            private static readonly Xamarin.Essentials.DisplayInfo display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

            public override Size PixelScreenSize => new Size(display.Width, display.Height);

            public override Size ScaledScreenSize => new Size(display.Width / display.Density, display.Height / display.Density);

            public override double ScalingFactor => display.Density;
        }

        private sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private readonly Looper looper;

            public AndroidPlatformServices(Looper looper)
            {
                this.looper = looper;
            }

            public bool IsInvokeRequired => !looper.IsCurrentThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always queued, even from the main thread, as on Android.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

            public Ticker CreateTicker() => new LooperTicker(looper);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            /// <summary>
            /// Android's sizes, in scaled points.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStreamAsync(cancellationToken);
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri.AbsoluteUri}");

            /// <summary>
            /// Runs the callback on the main loop after each interval until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Run(async () =>
                {
                    var again = true;
                    while (again)
                    {
                        await Task.Delay(interval);
                        var done = new TaskCompletionSource<bool>();
                        looper.Post(() => done.SetResult(callback()));
                        again = await done.Task;
                    }
                });
            }

            public void QuitApplication() => Environment.Exit(0);

            /// <summary>
            /// Nothing is measured: there are no native views.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        /// <summary>
        /// Drives Forms animations at about 60 frames a second on the main loop.
        /// </summary>
        private sealed class LooperTicker : Ticker
        {
            private readonly Looper looper;
            private Timer timer;

            public LooperTicker(Looper looper)
            {
                this.looper = looper;
            }

            protected override void EnableTimer()
            {
                timer = new Timer(_ => looper.Post(() => SendSignals(-1)), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The app's private files, in a folder of the user's local data.
        /// </summary>
        private sealed class AppStorage : IIsolatedStorageFile
        {
            private static readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "xamarin-forms-app");

            private static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(root);
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool isPaused;

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Makes the app current, sends its start and shows its main page.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            application.SendStart();
            application.MainPage?.SendAppearing();
        }

        protected override void OnPause()
        {
            base.OnPause();
            isPaused = true;
            application?.SendSleep();
        }

        /// <summary>
        /// The first resume follows the start; only a resume after a pause reaches the app.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!isPaused) return;
            isPaused = false;
            application?.SendResume();
        }
    }
}
