/*
 * Publish-subscribe messaging inside the app. A subscriber registers a handler for one MessageBase
 * type, and each Send method publishes one kind of message: lifecycle stages, tab changes, going
 * to device settings, push notification events and snow status updates.
 */
using System;
using SnowParking.Models;

namespace SnowParking.Services
{
    public interface IMessagePubSubService
    {
        void Subscribe<T>(object subscriber, Action<T> handler) where T : MessageBase;

        void SendAppLifeCycleMessage(AppLifeCycleType appLifeCycleType);

        void SendChangeTabMessage(TabType activeTab);

        void SendGoToDeviceSettingsMessage();

        void SendPushNotificationReceivedMessage(PushNotificationReceivedMessage message);

        void SendPushNotificationSubscriptionMessage(PushNotificationSubscriptionMessage message);

        void SendPushNotificationTokenReceivedMessage(PushNotificationTokenReceivedMessage message);

        void SendSnowStatusUpdatedMessage(SnowStatusUpdatedMessage message);
    }
}
