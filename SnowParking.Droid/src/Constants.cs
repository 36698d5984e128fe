/*
 * Holds the connection settings for the notification hubs: a listen-only connection string and a
 * hub name for a dev and a prod namespace.
 */
namespace SnowParking.Droid
{
    public static class Constants
    {
        public const string ListenConnectionStringDev = "Endpoint=sb://ntfns-snowemergency-dev-001.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<dev-listen-shared-access-key>";
        public const string NotificationHubNameDev = "ntf-snowemergency-dev-001";

        /// <summary>
        /// Only these prod values are read by the registration code that builds the hub tuples.
        /// </summary>
        public const string ListenConnectionStringProd = "Endpoint=sb://ntfns-snowemergency-prod-001.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<prod-listen-shared-access-key>";
        public const string NotificationHubNameProd = "ntf-snowemergency-prod-001";
    }
}
