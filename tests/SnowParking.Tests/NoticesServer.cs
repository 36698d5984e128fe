/*
 * Serves a notices feed over HTTP on the loopback address for tests. The constructor picks a free
 * port, starts an HttpListener and runs Serve on a background task. Serve reads Json and
 * StatusCode afresh for each request, so a test can change them between requests. Notice and
 * Notices build the feed's JSON with dates relative to now. Dispose closes the listener, which
 * ends the serve loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SnowParking.Tests
{
    /// <summary>
    /// The city's notices server on 127.0.0.1: answers every GET with Json (or StatusCode when it is
    /// not 200) and counts the requests.
    /// </summary>
    public sealed class NoticesServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Incremented by the serve task and read by tests on another thread, so it is written with
        /// Interlocked and read with Volatile.
        /// </summary>
        private int requests;

        public NoticesServer()
        {
            // Starting a TcpListener on port 0 lets the system choose a free port. The listener is
            // stopped again so that the HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/emergency-en.json";
            // The prefix is the root path, so a request to any path on this port gets the same
            // answer as Url.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public string Json { get; set; } = "{\"notices\":[]}";

        public int StatusCode { get; set; } = 200;

        public int Requests => Volatile.Read(ref requests);

        public void Dispose() => listener.Close();

        /// <summary>
        /// A notice in the server's format; the dates are now plus the given hours.
        /// </summary>
        public static string Notice(string title, double publishHours, double expireHours) =>
            $"{{\"date\":\"today\",\"title\":\"{title}\",\"description\":\"{title} text\",\"noticetype\":\"Notice\"," +
            $"\"publishDate\":\"{DateTime.Now.AddHours(publishHours):s}\",\"expireDate\":\"{DateTime.Now.AddHours(expireHours):s}\"," +
            $"\"linktext\":\"{title} link\",\"linkurl\":\"https://www.citysnow.example/{title.Replace(' ', '-')}\"}}";

        public static string Notices(params string[] notices) => "{\"notices\":[" + string.Join(",", notices) + "]}";

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose has closed the listener, GetContextAsync throws and the loop
                    // returns.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Interlocked.Increment(ref requests);
                var body = Encoding.UTF8.GetBytes(Json);
                context.Response.StatusCode = StatusCode;
                // For any status other than 200 no body is written, so the client receives only
                // the status code.
                if (StatusCode == 200) await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }
    }
}
