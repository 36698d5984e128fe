/*
 * Downloads a JSON notice feed over one shared HttpClient and turns it into Notice objects.
 * GetNotices sends a GET with its own cancellation deadline and, on a success status, passes the
 * response to DeserializeJsonFromHttpResponse. That method reads the "notices" array and converts
 * each element through NoticeDTO and NoticeDTOConverter. Failures at either step are logged and
 * returned as null rather than thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SnowParking.Converters;
using SnowParking.Helpers;
using SnowParking.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace SnowParking.Services
{
    public class WebService : IWebService
    {
        /// <summary>
        /// Shared by all instances so connections are reused; its own timeout is switched off, so
        /// the per-request CancellationTokenSource in GetNotices is the only deadline.
        /// </summary>
        static HttpClient httpClient = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        #region Constructor

        public WebService()
        {
        }

        #endregion // Constructor


        #region Methods
        /// <summary>
        /// Returns null on a non-success status, when deserializing fails, and when the request
        /// throws, including on the 20 second timeout: each is a failed read.
        /// </summary>
        public async Task<List<Notice>> GetNotices(string uri)
        {

            List<Notice> results = new List<Notice>();
            try
            {
                System.Console.WriteLine("Get Notices().Start " + DateTime.Now.ToLocalTime().ToString());
                using (var cts = new CancellationTokenSource())
                {
                    cts.CancelAfter(TimeSpan.FromSeconds(20));
                 
                    using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(uri)))
                    {

                        // ResponseContentRead buffers the whole body before this returns, so the
                        // deadline covers the download as well as the headers.
                        using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cts.Token))
                        {

                            if (response.IsSuccessStatusCode)
                            {
                                // A success status with a malformed body still yields null here,
                                // because the deserializer returns null on error.
                                results = await DeserializeJsonFromHttpResponse(response);
                                System.Console.WriteLine("Get Notices().return " + DateTime.Now.ToLocalTime().ToString());
                                return results;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                results = null;
            }

            return results;

        }


        #region Deserializing Methods

        async Task<List<Notice>> DeserializeJsonFromHttpResponse(HttpResponseMessage response)
        {
            List<Notice> results;
            try
            {
                // docs say to use this method when the content string is small - the ReadAsStreamAsync is more efficient memory wise.
                var responseAsString = await response.Content.ReadAsStringAsync();
                // Every top-level value must be an array of objects, e.g. {"notices": [{...},
                // {...}]}; a top-level value of any other shape throws, and the whole read fails.
                var dataObjects = JsonConvert.DeserializeObject<Dictionary<string, JObject[]>>(responseAsString);
                // A body with no "notices" key throws KeyNotFoundException, which is caught below,
                // so the result is null rather than an empty list.
                var noticeDtoArray = dataObjects["notices"].ToList();

                results = new List<Notice>();
                foreach (var dtoObject in noticeDtoArray)
                {
                    // Each element is turned back into text and parsed again so that
                    // NoticeDTOConverter applies; elements that come back null are skipped, but
                    // one that throws fails the whole list.
                    var dto = JsonConvert.DeserializeObject<NoticeDTO>(dtoObject.ToString(), new NoticeDTOConverter());
                    if (dto != null) results.Add(new Notice(dto));
                }

            }
            catch (Exception ex)
            {
                results = null;
                Console.WriteLine("Error deserializing: " + ex.Message);
                LogHelper.LogError(ex, "Error deserializing");
            }

            return results;
        } // end method

        #endregion // Deserializing Methods


        #region Default Data

        private static List<Notice> DefaultList()
        {
            var items = new List<Notice>();

            return items;
        }

        #endregion // Default Data

        #endregion // Methods
    }
}
