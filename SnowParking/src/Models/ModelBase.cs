/*
 * Shared identity and timestamp properties: a Guid, a string key, and creation and modification
 * times.
 */
namespace SnowParking.Models
{
    using System;

    public class ModelBase
    {
        public Guid Guid { get; set; }
        public string GuidKey { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }
}
