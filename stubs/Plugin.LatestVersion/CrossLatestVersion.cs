// Stand-in for Xam.Plugin.LatestVersion, which no registry here serves. The store can't be reached:
// the version of the store listing is the STORE_VERSION setting, and without it the store has
// nothing newer than the installed version (Xamarin.Essentials' AppInfo.VersionString).
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<string> GetLatestVersionNumber();

        Task<bool> IsUsingLatestVersion();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();

        private sealed class LatestVersionImplementation : ILatestVersion
        {
            public Task<string> GetLatestVersionNumber()
            {
                return Task.FromResult(Environment.GetEnvironmentVariable("STORE_VERSION") ?? AppInfo.VersionString);
            }

            /// <summary>
            /// Compares version numbers part by part, so 5.10 is newer than 5.9.
            /// </summary>
            public async Task<bool> IsUsingLatestVersion()
            {
                var latest = Version.Parse(await GetLatestVersionNumber());
                var installed = Version.Parse(AppInfo.VersionString);
                return installed >= latest;
            }
        }
    }
}
