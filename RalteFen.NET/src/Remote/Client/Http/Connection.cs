using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace BeldeVia.Remote.Client.Http
{
    /// <summary>
    /// Sends a library's calls to the service as requests "/{area}/{call}?{parameter}={value}", a
    /// stream argument as the body, and turns the answers back into results or exceptions.
    /// </summary>
    public sealed class Connection : IDisposable
    {
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public Connection()
        {
            Monitor = new ConnectionMonitor(() => Info());
        }

        public ConnectionMonitor Monitor { get; }

        public ServiceInfos ServiceInfos { get; } = new ServiceInfos();

        private Uri address;

        /// <summary>
        /// Connects to the service at the address: asks what it is, then watches it.
        /// </summary>
        /// <exception cref="SocketException">No service answers at the address.</exception>
        /// <exception cref="TimeoutException">The service does not answer in time.</exception>
        public void Connect(string serviceAddress, SynchronizationContext context)
        {
            address = new Uri(serviceAddress.EndsWith("/") ? serviceAddress : serviceAddress + "/");
            var info = Info();
            ServiceInfos.ServiceRunsInTheCloud = info.GetAttribute("cloud") == "true";
            Monitor.Start(info.GetAttribute("id"), context);
        }

        /// <summary>
        /// Makes a call; the arguments are the properties of an object, a stream among them the body.
        /// </summary>
        public HttpContent Call(string area, string call, object arguments)
        {
            var properties = arguments?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0];
            var query = string.Join("&", properties.Where(p => !(p.GetValue(arguments) is Stream) && p.GetValue(arguments) != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(arguments), System.Globalization.CultureInfo.InvariantCulture))));
            var body = properties.Select(p => p.GetValue(arguments)).OfType<Stream>().FirstOrDefault();
            return Send(area + "/" + call + (query == "" ? "" : "?" + query), body == null ? null : new StreamContent(body));
        }

        public string Text(string area, string call, object arguments = null) => Call(area, call, arguments).ReadAsStringAsync().Result;

        public Stream Data(string area, string call, object arguments = null) => new MemoryStream(Call(area, call, arguments).ReadAsByteArrayAsync().Result);

        public void Dispose()
        {
            Monitor.Dispose();
            http.Dispose();
        }

        private XmlElement Info()
        {
            return Control.Parse(Send("", null).ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A GET of the path, a POST when there is a body.
        /// </summary>
        private HttpContent Send(string path, HttpContent body)
        {
            if (address == null)
            {
                throw new LogicException("Not connected to a service.");
            }
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, new Uri(address, path)) { Content = body };
            // No kept-alive connection outlives a service that stopped.
            request.Headers.ConnectionClose = true;
            HttpResponseMessage response;
            try
            {
                response = http.SendAsync(request).Result;
            }
            catch (AggregateException ex)
            {
                Monitor.NotAnswered();
                if (ex.InnerException is TaskCanceledException)
                {
                    throw new TimeoutException($"The service at {address} did not answer in time.");
                }
                var cause = ex.InnerException;
                while (cause.InnerException != null && !(cause is SocketException))
                {
                    cause = cause.InnerException;
                }
                throw cause as SocketException ?? ex.InnerException;
            }
            Monitor.Answered(response.Headers.TryGetValues("X-Service-Id", out var ids) ? ids.First() : null);
            if (response.IsSuccessStatusCode)
            {
                return response.Content;
            }
            var message = response.Content.ReadAsStringAsync().Result;
            var type = response.Headers.TryGetValues("X-Exception", out var types) ? types.First() : "";
            throw type == typeof(InvalidArgumentException).FullName ? new InvalidArgumentException(message)
                : type == typeof(LogicException).FullName ? new LogicException(message)
                : type == typeof(NotSupportedException).FullName ? new NotSupportedException(message)
                : (System.Exception)new BeldeVia.Exception(message);
        }
    }
}
