/*
 * Holds the key names under which app settings are saved and read; each field is a key string, not
 * the setting's value.
 */
namespace SnowParking.Helpers
{
    public class SettingsHelper
    {
        #region Constructors

        public SettingsHelper()
        {
        }

        #endregion

        #region Public Fields

        public static string BaseMapUrl = "BaseMapUrl";
        public static string IsPushEnabled = "ArePushNotificationsEnabled";
        public static string IsSubscribedToAllAlerts = "IsSubscribedToAllAlerts";
        public static string IsSubscribedToMajorAlerts = "IsSubscribedToMajorAlerts";
        public static string LastUpdatedSnowStatus = "LastUpdatedSnowStatus";
        public static string PushRegistrationId = "PushRegistrationId";
        public static string PushToken = "PushToken";
        /// <summary>
        /// This key ends with a space, and keys match only as exact strings, so trimming it would
        /// make a different key from the one earlier values were saved under.
        /// </summary>
        public static string ShouldAppStartOnMapTab = "ShouldAppStartOnMapTab ";
        public static string ShouldPointToAzureProd = "ShouldPointToAzureProd";
        /// <summary>
        /// The stored key is "DebugSnowStatus", not the field name, so code that reads this setting
        /// elsewhere must use that exact string.
        /// </summary>
        public static string SnowStatus = "DebugSnowStatus";

        #endregion
    }
}
