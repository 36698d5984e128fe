/*
 * Maps typed publishing onto the Xamarin.Forms MessagingCenter, using the message type's simple
 * class name as the channel key. Publishers and subscribers that use the same T therefore meet on
 * the same channel. Each Send helper builds or passes through a specific message type and routes
 * it through Publish.
 */
using SnowParking.Models;
using System;
using Xamarin.Forms;

namespace SnowParking.Services
{
    public class MessagePubSubService : IMessagePubSubService
    {

        #region Constructor
        public MessagePubSubService()
        {

        }
        #endregion // Constructor


        #region Methods

        public void Publish<T>(T message) where T : MessageBase
        {
            // typeof(T) is the compile-time type argument, not the runtime type, so a derived
            // message published as its base type reaches only base-type subscribers. Classes with
            // the same name in different namespaces share one channel.
            string name = typeof(T).Name;
            MessagingCenter.Send<T>(message, name);
        }


        public void Subscribe<T>(object subscriber, Action<T> handler) where T : MessageBase
        {
            string name = typeof(T).Name;
            // The subscriber object is the key that Unsubscribe later uses, and Unsubscribe must
            // be called with the same T.
            MessagingCenter.Subscribe(subscriber, name, handler);

        }


        public void Unsubscribe<T>(object subscriber) where T : MessageBase
        {
            string name = typeof(T).Name;
            MessagingCenter.Unsubscribe<T>(subscriber, name);
        } // end method



        public void SendAppLifeCycleMessage(AppLifeCycleType appLifeCycleType)
        {
            var message = new AppLifeCycleMessage(appLifeCycleType);
            Publish(message);

        } // end method


        public void SendChangeTabMessage(TabType activeTab)
        {
            // No target is given (null); only the active tab is carried, on the NavigateToMessage
            // channel.
            var message = new NavigateToMessage(NavigateToMessageType.ActiveTabChanged, null, activeTab);
            SendNavigateToMessage(message);

        } // end method


        public void SendGoToDeviceSettingsMessage()
        {
            var message = new GoToDeviceSettingsMessage();
            Publish(message);

        } // end method


        public void SendNavigateToMessage(NavigateToMessage message)
        {
            Publish(message);

        } // end method

        public void SendPushNotificationReceivedMessage(PushNotificationReceivedMessage message)
        {
            Publish(message);

        } // end method

        public void SendPushNotificationSubscriptionMessage(PushNotificationSubscriptionMessage message)
        {
            Publish(message);
        } // end method

        public void SendPushNotificationTokenReceivedMessage(PushNotificationTokenReceivedMessage message)
        {
            Publish(message);
        } // end method

        public void SendSnowStatusUpdatedMessage(SnowStatusUpdatedMessage message)
        {
            Publish(message);
        } // end method


        #endregion // Methods
    }
}
