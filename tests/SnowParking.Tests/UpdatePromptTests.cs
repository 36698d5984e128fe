/*
 * Checks through a PhoneRun that a newer store version brings up the update prompt and that its
 * button opens the store page.
 */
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
            // EndsWith makes the browser launch the last thing printed after the tap.
            Assert.EndsWith("[browser] https://play.google.com/store/apps/details?id=APP_PACKAGE_ID\n", output);
        }
    }
}
