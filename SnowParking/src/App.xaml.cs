/*
 * Boots the Xamarin.Forms app. It licenses and initializes ArcGIS Runtime, loads the XAML, sets a
 * default push preference, builds a DryIoc container of singletons, then resolves the pub/sub
 * service and asks the navigation service to build the main page. The start, sleep and resume
 * lifecycle callbacks are forwarded as messages through the pub/sub service. Static members share
 * the container, screen metrics and a lazily resolved web service. Order matters: the container
 * must exist before anything is resolved from it.
 */
using Esri.ArcGISRuntime;
using Xamarin.Forms;

using SnowParking.Helpers;
using SnowParking.Models;
using SnowParking.Services;
using SnowParking.Pages;
using DryIoc;
using Xamarin.Essentials;
using SnowParking.Views;
using SnowParking.ViewModels;
using SnowParking.Controls;
using SnowParking.PageModels;
using Acr.UserDialogs;

namespace SnowParking
{
    public partial class App
    {
        static IWebService webService;
        /// <summary>
        /// Both safe-area insets start at zero until something assigns them.
        /// </summary>
        public static double SafeAreaBottom { get; set; } = 0;
        public static double SafeAreaTop { get; set; } = 0;
        /// <summary>
        /// Pixel size divided by display density gives device-independent units, truncated to an
        /// int. For example, 2400 px at density 3 gives 800. These are computed once, when the type
        /// is first used.
        /// </summary>
        public static int ScreenHeight { get; set; } = (int)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
        public static int ScreenWidth { get; set; } = (int)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
        public static bool ShouldRunCallBrokenJson { get; set; } = false;

        public static IContainer AppContainer { get; private set; }
        public static IMessagePubSubService MessagePubSubService { get; private set; }

        public static IWebService WebService
        {
            get
            {
                // The web service is resolved on first access and cached. AppContainer must
                // already be built by the constructor, or this call throws.
                if (webService == null)
                {
                    webService = (IWebService)AppContainer.GetService(typeof(IWebService));
                }
                return webService;
            }
        }

        public App()
        {
            // Set Licensing
            ArcGISRuntimeEnvironment.SetLicense("ARCGIS_RUNTIME_LICENSE_KEY");

            // Init arcgis
            ArcGISRuntimeEnvironment.Initialize();

            InitializeComponent();

            InitPreferences();

            // This must come before the next line, because resolving from a null AppContainer
            // would throw.
            RegisterIOCItems();

            MessagePubSubService = (IMessagePubSubService)AppContainer.GetService(typeof(IMessagePubSubService));

            // Define the startup page for app
            if (MainPage == null)
            {
                // The page is built only if none has been assigned yet.
                MainPage = CreateMainPage();
            }
        }

        ContentPage CreateMainPage()
        {
            // The navigation service is a container singleton, so this is the same instance other
            // code resolves.
            var navService = (INavService)AppContainer.GetService(typeof(INavService));
            var page = navService.CreateContentPage(typeof(MainPage), true);
            return page;
        }
        
        protected override void OnStart()
        {
            // With no binding context on the main page, the stored status is not reset and no
            // OnStart message is sent.
            if (MainPage.BindingContext == null) return;

            // The stored last-updated snow status is cleared on every start that gets past the
            // check above.
            Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, "");

            var lifecycleMessage = AppLifeCycleType.OnStart;
            MessagePubSubService.SendAppLifeCycleMessage(lifecycleMessage);
        }

        protected override void OnSleep()
        {
            var lifecycleMessage = AppLifeCycleType.OnSleep;
            MessagePubSubService.SendAppLifeCycleMessage(lifecycleMessage);
        }

        protected override void OnResume()
        {
            var lifecycleMessage = AppLifeCycleType.OnResume;
            MessagePubSubService.SendAppLifeCycleMessage(lifecycleMessage);
        }

        public static string ApplicationName => "BrivaroSnowEmergency";
        
        void InitPreferences()
        {
            // The default is seeded only on first run, so a value the user already saved is kept.
            if (Preferences.ContainsKey(SettingsHelper.IsPushEnabled)) return;

            Preferences.Set(SettingsHelper.IsPushEnabled, true);
        }
        
        void RegisterIOCItems()
        {
            AppContainer = new Container();
            // Singleton is the default lifetime, and each registration below also passes it
            // explicitly.
            AppContainer.Rules.WithDefaultReuse(Reuse.Singleton);
            // Keep means a second registration of the same service type is ignored and the first
            // one wins.
            AppContainer.Rules.WithDefaultIfAlreadyRegistered(IfAlreadyRegistered.Keep);

            // Services
            AppContainer.Register<IFormsService, FormsService>(Reuse.Singleton);
            AppContainer.Register<IMapService, MapService>(Reuse.Singleton);
            AppContainer.Register<IMessagePubSubService, MessagePubSubService>(Reuse.Singleton);
            AppContainer.Register<INavService, NavService>(Reuse.Singleton);
            AppContainer.Register<IWebService, WebService>(Reuse.Singleton);
            
            // MainPage and content
            AppContainer.Register<MainPage>(Reuse.Singleton, setup: Setup.With(allowDisposableTransient: true));
            AppContainer.Register<CustomNavBar>(Reuse.Singleton);
            AppContainer.Register<CustomTabBar>(Reuse.Singleton);
            AppContainer.Register<HomeView>(Reuse.Singleton);
            AppContainer.Register<MapView>(Reuse.Singleton);
            AppContainer.Register<SettingsView>(Reuse.Singleton);
            AppContainer.Register<SnowStatusFullScreenView>(Reuse.Singleton);
            AppContainer.Register<SnowStatusView>(Reuse.Singleton);

            // PageModels and ViewModels
            AppContainer.Register<MainPageModel>(Reuse.Singleton, setup: Setup.With(allowDisposableTransient: true));
            AppContainer.Register<HomeViewModel>(Reuse.Singleton, setup: Setup.With(allowDisposableTransient: true));
            AppContainer.Register<MapViewModel>(Reuse.Singleton, setup: Setup.With(allowDisposableTransient: true));
            AppContainer.Register<SettingsViewModel>(Reuse.Singleton);
        }

        public static bool IsAndroid()
        {
            // Compares the current platform string with the string form of DevicePlatform.Android.
            return Device.RuntimePlatform == DevicePlatform.Android.ToString();
        }
    }
}
