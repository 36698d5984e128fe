/*
 * Puts platform services behind IFormsService: app store version checks through
 * CrossLatestVersion, opening UrlHelper.AppStoreUrl in an external browser, opening other links in
 * the system-preferred browser, and running work on the UI thread. The class keeps no state, so
 * each call goes straight to the library.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.LatestVersion;

using SnowParking.Helpers;

namespace SnowParking.Services
{
    public class FormsService : IFormsService
    {
        #region Constructors
        public FormsService()
        {
        }
        #endregion

        #region Methods
        public async Task<string> GetLatestAppStoreVersion()
        {
            return await CrossLatestVersion.Current.GetLatestVersionNumber();
        }

        public async Task<bool> GetIsUsingLatestVersion()
        {
            return await CrossLatestVersion.Current.IsUsingLatestVersion();
        }

        public async Task GoToLatestVersionInAppStore()
        {
            var uri = new Uri(UrlHelper.AppStoreUrl);

            await Browser.OpenAsync(uri, BrowserLaunchMode.External);
        }

        /// <summary>
        /// Queues the action and returns at once; OnMainThreadAsync waits for it to finish.
        /// </summary>
        public void OnMainThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }

        public async Task OnMainThreadAsync(Action action)
        {
            await MainThread.InvokeOnMainThreadAsync(action);
        }

        public async Task OpenBrowser(Uri uri)
        {
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        #endregion
    }
}
