/*
 * Json.NET converter that builds a NoticeDTO by reading twelve known keys of a JSON object as
 * strings and passing them by position to the NoticeDTO constructor. GetValueForKey turns absent
 * keys into empty strings rather than null. An object is returned only when date, description,
 * title and noticetype pass HasValue. Otherwise, or when reading throws, ReadJson returns null
 * instead of failing the surrounding deserialization. Writing goes through the serializer's
 * default handling.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SnowParking.Extensions;
using SnowParking.Helpers;
using SnowParking.Models;

namespace SnowParking.Converters
{
    public class NoticeDTOConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(NoticeDTO);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Reads the whole current object and moves the reader past it; a token that is not
                // an object throws here and lands in the catch below.
                JObject dtoObj = JObject.Load(reader);

                var date = GetValueForKey(dtoObj, "date");
                var description = GetValueForKey(dtoObj, "description");
                var expireDate = GetValueForKey(dtoObj, "expireDate");
                var header = GetValueForKey(dtoObj, "header");
                var id = GetValueForKey(dtoObj, "id");
                var image = GetValueForKey(dtoObj, "image");
                var linktext = GetValueForKey(dtoObj, "linktext");
                var linkurl = GetValueForKey(dtoObj, "linkurl");
                var noticetype = GetValueForKey(dtoObj, "noticetype");
                var publishDate = GetValueForKey(dtoObj, "publishDate");
                var title = GetValueForKey(dtoObj, "title");
                var version = GetValueForKey(dtoObj, "version");

                // Ensure we are able to create an NoticeDTO instance from this obj
                if (date.HasValue() &&
                    description.HasValue() &&
                    title.HasValue() &&
                    noticetype.HasValue())
                {
                    // All twelve arguments are passed by position, so this order must match the
                    // constructor's parameter order.
                    return new NoticeDTO(date, description, expireDate, header, id, image, linktext, linkurl, noticetype, publishDate, title, version);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("NoticeDTOConverter - Error deserializing NoticeDTO: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// With CanWrite false, Json.NET never calls WriteJson and serializes NoticeDTO without
        /// this converter.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        // Used to prevent nulling out the value we set in the json with a default value when the key is not available in the jObj
        string GetValueForKey(JObject jObj, string key)
        {
            // A missing key yields an empty string. A JSON null yields null, and a number is
            // converted to text, so "id": 42 gives "42". An object or array value throws on the
            // cast, is logged, and leaves the empty string.
            string val = string.Empty;
            try
            {
                if (jObj.ContainsKey(key))
                {
                    val = (string)jObj[key];
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex, "Error getting jobject value for key: " + key);
            }

            return val;
        }
    }
}
