/*
 * Plain data shape for a push notification: its text, notice type, publish time and a list of
 * tags.
 */
namespace SnowParking.Models
{
    using System;
    using System.Collections.Generic;

    public class PushNotification
    {
        public string Description { get; set; }
        public NoticeType NoticeType { get; set; }
        public DateTime PublishDate { get; set; }
        public List<string> Tags { get; set; }
        public string Title { get; set; }
    }
}
