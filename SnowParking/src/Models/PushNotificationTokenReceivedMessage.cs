/*
 * Message that carries a push token; only the constructor can set it.
 */
namespace SnowParking.Models
{
    public class PushNotificationTokenReceivedMessage : MessageBase
    {
        public PushNotificationTokenReceivedMessage(string token)=>
            Token = token;

        public string Token { get; private set; }
    }
}
