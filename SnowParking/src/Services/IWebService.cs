/*
 * Fetches the list of notices from the given URI.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SnowParking.Models;

namespace SnowParking.Services
{
    public interface IWebService
    {
        Task<List<Notice>> GetNotices(string uri);
    }
}
