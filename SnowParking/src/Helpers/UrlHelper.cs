/*
 * Holds the app's outbound links and routes a link string to an action: "tel:" places a phone
 * call, "tab:" asks the pub/sub service to switch tabs, and any other absolute URI opens in the
 * system browser on the main thread. The pub/sub service is resolved lazily from App.AppContainer
 * on first use and then cached, so the container must be built before the first "tab:" link is
 * followed.
 */
namespace SnowParking.Helpers
{
    using System;
    using Extensions;
    using Models;
    using Services;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public static class UrlHelper
    {
        #region Static Fields

        private static string AppStoreUrlAndroid = "https://play.google.com/store/apps/details?id=APP_PACKAGE_ID";
        private static string AppStoreUrlIos = "itms-apps://itunes.apple.com/app/idAPP_STORE_ID";

        /// <summary>
        /// Entries starting with "tel:" are meant for GoToUrl, which strips the prefix and dials
        /// the rest.
        /// </summary>
        public static string ContactUsCallHotLine = "tel:5555550100";
        public static string ContactUsCall311 = "tel:5555550111";
        public static string ContactUsSignUpForAlerts = "https://www.citysnow.example/getting-around/snow/snow-emergencies/snow-updates/";
        public static string ContactUsFacebook = "https://www.facebook.com/ExampleCitySnowAlerts/";
        public static string ContactUsTwitter = "https://mobile.twitter.com/examplecitysnow";

        public static string GeneralInfoSignUpForAlerts = "https://www.citysnow.example/getting-around/snow/snow-emergencies/snow-updates/";
        public static string GeneralInfoImpoundLot = "https://www.citysnow.example/getting-around/parking-driving/impound-lot/";
        public static string GeneralInfoParkingRules = "https://www.citysnow.example/getting-around/snow/snow-emergencies/snow-parking-rules/";
        public static string GeneralInfoReportAnIssue = "https://www.citysnow.example/report-an-issue/sidewalk-snow-ice/";
        public static string GeneralInfoSidewalkShoveling = "https://www.citysnow.example/getting-around/snow/snow-clearing/sidewalk-snow-clearing/";

        public static string LanguageEspañol = "http://www2.citysnow.example/snow/espa%C3%B1ol/index.htm#TopOfPage";
        public static string LanguageHmoob = "http://www.citysnow.example/snow/hmoob/index.htm#TopOfPage";
        public static string LanguageSomaaliga = "http://www.citysnow.example/snow/somaaliga/index.htm#TopOfPage";
        public static string LanguageOromo = "http://www.citysnow.example/snow/oromo/index.htm#TopOfPage";
        public static string LanguageVietnamese = "http://www.citysnow.example/snow/vietnamese/index.htm#TopOfPage";

        public static string SnowStatusUnknownCallUs = "tel:5555550100";
        public static string SnowStatusBrokenJsonTest = "https://www-test.citysnow.example/media/citysnowsite/site-assets/javascript/site-wide-notices-for-mobile/emergency-en2021.json";
        public static string SnowStatusUrlDev = "https://www-test.citysnow.example/media/citysnowsite/site-assets/javascript/site-wide-notices-for-mobile/emergency-en.json";
        public static string SnowStatusUrlProd = "https://www.citysnow.example/media/citysnowsite/site-assets/javascript/site-wide-notices-for-mobile/emergency-en.json";

        public static string SettingsPageSignUpForNewsletter = "https://www.citysnow.example/getting-around/snow/snow-emergencies/snow-updates/";
        public static string SettingsPageSignUpForTextUpdates = "https://www.citysnow.example/getting-around/snow/snow-emergencies/snow-updates/";

        /// <summary>
        /// Cache behind MessagePubSubService; it stays null until the first tab switch.
        /// </summary>
        private static IMessagePubSubService _messagePubSubService;

        #endregion

        #region Public Properties

        /// <summary>
        /// The SNOW_STATUS_URL setting points the app at another notices server; without it the
        /// production URL is read.
        /// </summary>
        public static string SnowStatusUrl => Environment.GetEnvironmentVariable("SNOW_STATUS_URL") ?? SnowStatusUrlProd;

        public static IMessagePubSubService MessagePubSubService =>
           _messagePubSubService ?? (_messagePubSubService = (IMessagePubSubService)App.AppContainer.GetService(typeof(IMessagePubSubService)));

        /// <summary>
        /// Android gets the Play Store link; every other platform gets the App Store link.
        /// </summary>
        public static string AppStoreUrl => App.IsAndroid() ? AppStoreUrlAndroid : AppStoreUrlIos;

        #endregion

        #region Public Methods

        /// <summary>
        /// urlString must not be null, because StartsWith is called on it directly.
        /// </summary>
        public static void GoToUrl(string urlString)
        {
            // The "tel:" and "tab:" prefixes are tested before Uri.TryCreate because such strings
            // would also parse as absolute URIs and would otherwise be sent to the browser.
            if (urlString.StartsWith("tel:"))
            {
                // Replace removes every "tel:" in the string, not only the leading one.
                var phoneNumber = urlString.Replace("tel:", "");
                PlacePhoneCall(phoneNumber);
            }
            else if (urlString.StartsWith("tab:"))
            {
                var tabRaw = urlString.Replace("tab:", "");
                // Tab names match case-insensitively, so "tab:map" switches to Map, while an
                // unknown name such as "tab:foo" falls back to Settings.
                var tabType = tabRaw.ToEnum(TabType.Settings);
                MessagePubSubService.SendChangeTabMessage(tabType);
            }
            
            else if (Uri.TryCreate(urlString, UriKind.Absolute, out Uri resultUri))
            {
                // The browser launch is queued on the UI thread and not awaited, so GoToUrl
                // returns before the browser opens.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Browser.OpenAsync(resultUri, BrowserLaunchMode.SystemPreferred);
                });
            }
        }


        public static void PlacePhoneCall(string number)
        {
            // A dialer failure is logged and swallowed; callers get no signal that the call was
            // not placed.
            try
            {
                PhoneDialer.Open(number);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        #endregion
    }
}
