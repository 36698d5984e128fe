/*
 * Implements IMessagePubSubService by appending the payloads of tab-change, push-subscription and
 * token messages to public lists that tests assert on. Subscribe and the other sends do nothing,
 * so no handler is ever called.
 */
using System;
using System.Collections.Generic;
using SnowParking.Models;
using SnowParking.Services;

namespace SnowParking.Tests
{
    /// <summary>
    /// The app's message bus for tests that run one class in this process: it records what is
    /// sent.
    /// </summary>
    internal sealed class RecordingBus : IMessagePubSubService
    {
        public List<TabType> Tabs { get; } = new List<TabType>();

        public List<bool> Subscriptions { get; } = new List<bool>();

        public List<string> Tokens { get; } = new List<string>();

        public void SendChangeTabMessage(TabType activeTab) => Tabs.Add(activeTab);

        /// <summary>
        /// Only the IsEnabled flag of each subscription message is kept.
        /// </summary>
        public void SendPushNotificationSubscriptionMessage(PushNotificationSubscriptionMessage message) => Subscriptions.Add(message.IsEnabled);

        public void SendPushNotificationTokenReceivedMessage(PushNotificationTokenReceivedMessage message) => Tokens.Add(message.Token);

        public void Subscribe<T>(object subscriber, Action<T> handler) where T : MessageBase { }

        public void SendAppLifeCycleMessage(AppLifeCycleType appLifeCycleType) { }

        public void SendGoToDeviceSettingsMessage() { }

        public void SendPushNotificationReceivedMessage(PushNotificationReceivedMessage message) { }

        public void SendSnowStatusUpdatedMessage(SnowStatusUpdatedMessage message) { }
    }
}
