/*
 * Shapes for deserializing the notices feed with Newtonsoft.Json: a top-level object whose
 * "notices" array becomes a list of NoticeDTO. Every notice field, dates included, stays a string
 * here, so any date parsing is left to the code that reads these objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SnowParking.Models
{

    public class NoticeDTO
    {
        public NoticeDTO()
        {
        }

        /// <summary>
        /// Assigns each argument to the like-named property; deserialization uses the public
        /// parameterless constructor and fills the properties by name.
        /// </summary>
        public NoticeDTO(string date, string description, string expireDate, string header, string id, string image, string linkText, string linkUrl, string noticeType, string publishDate, string title, string version)
        {
            this.Date = date;
            this.Description = description;
            this.ExpireDate = expireDate;
            this.Header = header;
            this.Id = id;
            this.Image = image;
            this.LinkText = linkText;
            this.LinkUrl = linkUrl;
            this.NoticeType = noticeType;
            this.PublishDate = publishDate;
            this.Title = title;
            this.Version = version;
        }
        public string Date { get; set; }

        public string Image { get; set; }

        public string NoticeType { get; set; }

        public string PublishDate { get; set; }

        public string Header { get; set; }

        public string Description { get; set; }

        public string ExpireDate { get; set; }

        public string Id { get; set; }

        public string LinkText { get; set; }

        public string LinkUrl { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }
    }

    public class NoticesDTO
    {
        [JsonConstructor]
        public NoticesDTO()
        {
            
        }

        /// <summary>
        /// If the JSON has no "notices" key, this list stays null rather than empty.
        /// </summary>
        [JsonProperty("notices")]
        public List<NoticeDTO> Notices { get; set; }
    }
}
