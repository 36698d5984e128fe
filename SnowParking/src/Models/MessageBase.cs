/*
 * Immutable message payloads for the app's publish/subscribe service, each deriving from
 * MessageBase so that subscribers choose messages by their concrete type. Every value is set in
 * the constructor and exposed through a private setter, so a handler sees exactly what the sender
 * built. MainPageModel subscribes to the life-cycle, navigation and push-received types and reacts
 * to each.
 */
using System;

namespace SnowParking.Models
{
    public class AppLifeCycleMessage : MessageBase
    {
        #region Constructors
        
        /// <summary>
        /// Sent for app start, sleep and resume; MainPageModel starts its snow-status timer on
        /// start and resume and stops it on sleep.
        /// </summary>
        public AppLifeCycleMessage(AppLifeCycleType appLifeCycleType)
        {
            this.AppLifeCycleType = appLifeCycleType;
        }

        #endregion


        #region Bindable Properties
        
        public AppLifeCycleType AppLifeCycleType { get; private set; }

        #endregion

    }

    public class GoToDeviceSettingsMessage : MessageBase
    {
        #region Constructors
        
        public GoToDeviceSettingsMessage()
        {
        }

        #endregion

    }

    /// <summary>
    /// Holds no data of its own; it is the common base that the pub/sub service's generic
    /// subscriptions are typed against.
    /// </summary>
    public class MessageBase
    {
        #region Constructors
        
        public MessageBase()
        {
        }

        #endregion

    }

    public class NavigateToMessage : MessageBase
    {
        #region Construtors

        /// <summary>
        /// Parameters is null when no extra values are passed. MainPageModel acts only on
        /// ActiveTabChanged messages and reads just TabType from them.
        /// </summary>
        public NavigateToMessage(NavigateToMessageType messageType, Type viewType, TabType tabType, object[] parameters = null)
        {
            this.MessageType = messageType;
            this.Parameters = parameters;
            this.TabType = tabType;
            this.ViewType = viewType;
        }

        #endregion


        #region Properties

        public NavigateToMessageType MessageType { get; private set; }

        public object[] Parameters { get; private set; }

        public TabType TabType { get; private set; }

        public Type ViewType { get; private set; }

        #endregion

    }
    
    public class PushNotificationReceivedMessage : MessageBase
    {
        #region Constructors
        
        public PushNotificationReceivedMessage(PushNotification pushNotification)
        {
            this.PushNotification = pushNotification;
        }

        #endregion


        #region Bindable Properties
        
        public PushNotification PushNotification { get; private set; }

        #endregion

    }

    public class PushNotificationSubscriptionMessage : MessageBase
    {
        #region Constructors
        
        public PushNotificationSubscriptionMessage(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
        }

        #endregion

        
        #region Properties

        public bool IsEnabled { get; private set; }

        #endregion
    }

}
