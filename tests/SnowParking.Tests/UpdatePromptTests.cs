using System;
using System.Threading.Tasks;
using SnowParking.Droid;
using SnowParking.Services;
using Xunit;

namespace SnowParking.Tests
{
    public class UpdatePromptTests
    {
        [Fact]
        public void ANewerStoreVersionBringsUpThePromptWhoseButtonOpensTheStore()
        {
            using var phone = new PhoneRun();
            phone.Settings["STORE_VERSION"] = "6.0.0";

            var output = phone.Run("screen", "tap Go to the App Store");

            Assert.Contains("New Version Available\nVersion 6.0.0 of the app is available.", output);
            Assert.EndsWith("[browser] https://play.google.com/store/apps/details?id=APP_PACKAGE_ID\n", output);
        }

        [Theory]
        [InlineData("5.1.0", true)]
        [InlineData("5.0.9", true)]
        [InlineData("5.10.0", false)]
        public async Task TheAppIsCurrentUnlessTheStoreHasAHigherVersionNumber(string storeVersion, bool isCurrent)
        {
            Xamarin.Essentials.Platform.Init(new LauncherActivity(), null);
            Environment.SetEnvironmentVariable("STORE_VERSION", storeVersion);
            try
            {
                Assert.Equal(isCurrent, await new FormsService().GetIsUsingLatestVersion());
            }
            finally
            {
                Environment.SetEnvironmentVariable("STORE_VERSION", null);
            }
        }
    }
}
