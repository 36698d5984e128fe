/*
 * Domain notice built from a NoticeDTO: the constructor turns the DTO's string dates, type and
 * version into typed values, and IsActive reports whether the notice is live at the moment it is
 * read.
 */
namespace SnowParking.Models
{
    using System;

    using SnowParking.Extensions;

    public class Notice
    {
        public Notice()
        {
        }

        public Notice(NoticeDTO dto)
        {
            Date = dto.Date;
            Description = dto.Description;
            // DateTime.Parse uses the current culture and throws on null or unparseable text, so a
            // bad ExpireDate or PublishDate stops the whole notice from being built.
            ExpireDate = DateTime.Parse(dto.ExpireDate);
            Header = dto.Header;
            Id = dto.Id;
            Image = dto.Image;
            LinkText = dto.LinkText;
            LinkUrl = dto.LinkUrl;
            // A blank or unknown type string becomes NoticeType.Notice.
            NoticeType = dto.NoticeType.ToEnum(NoticeType.Notice);
            PublishDate = DateTime.Parse(dto.PublishDate);
            Title = dto.Title;
            // A missing or non-numeric version becomes 0.0.
            Version = dto.Version.ToDouble();
        }


        /// <summary>
        /// Date is kept as the DTO's raw string, unlike the two parsed dates.
        /// </summary>
        public string Date { get; set; }

        public string Description { get; set; }

        public DateTime ExpireDate { get; set; }

        public string Header { get; set; }

        public string Id { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Recomputed against the clock on every read, so the same notice can switch from inactive
        /// to active and back over time.
        /// </summary>
        public bool IsActive => GetIsActive();

        public string LinkText { get; set; }

        public string LinkUrl { get; set; }

        public NoticeType NoticeType { get; set; }

        public DateTime PublishDate { get; set; }

        public string Title { get; set; }

        public double Version { get; set; }


        private bool GetIsActive()
        {
            // Uses local time with an inclusive expiry; for example, with publish at 9:00 and
            // expiry at 17:00, the notice is active at exactly 9:00 and inactive at exactly 17:00.
            var isExpired = ExpireDate <= DateTime.Now;
            return PublishDate <= DateTime.Now && !isExpired;
        }
    }
}
