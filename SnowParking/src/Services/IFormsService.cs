/*
 * Platform services for shared code: app store version checks and updates, main-thread dispatch,
 * and opening a browser.
 */
using System;
using System.Threading.Tasks;

namespace SnowParking.Services
{
    public interface IFormsService
    {
        Task<bool> GetIsUsingLatestVersion();

        Task<string> GetLatestAppStoreVersion();

        Task GoToLatestVersionInAppStore();

        void OnMainThread(Action action);

        Task OnMainThreadAsync(Action action);

        Task OpenBrowser(Uri uri);
    }
}
