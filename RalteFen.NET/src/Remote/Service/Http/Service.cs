using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace BeldeVia.Remote.Service.Http
{
    /// <summary>
    /// Serves library accesses over HTTP on one listener: a runtime library under "/runtime/",
    /// a training library under "/training/". A request "/{area}/{call}?{parameter}={value}" makes
    /// that call of the library's interface; a stream parameter is the request body. A text result
    /// is answered as XML, a stream as bytes, nothing as 204; a refused call is answered 400
    /// (invalid argument), 403 (not supported), 409 (logic) or 500 with the message as text.
    /// "/" answers &lt;service id cloud&gt;; every answer carries the service's id in "X-Service-Id", so
    /// that a client sees when another service took the address.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, KeyValuePair<Type, ILibraryAccess>> areas = new Dictionary<string, KeyValuePair<Type, ILibraryAccess>>();
        private readonly string id = Guid.NewGuid().ToString();

        /// <summary>
        /// A service at the addresses; images pass through it as their encoded bytes, so the factory makes none here.
        /// </summary>
        public Service(IImageFactory imageFactory, params string[] addresses)
        {
            foreach (var address in addresses)
            {
                listener.Prefixes.Add(address.EndsWith("/") ? address : address + "/");
            }
        }

        /// <summary>
        /// Serves the library access; the first call starts listening.
        /// </summary>
        public void Start(ILibraryAccess access)
        {
            var training = access is Training.ILibraryAccess;
            lock (areas)
            {
                areas[training ? "training" : "runtime"] = new KeyValuePair<Type, ILibraryAccess>(training ? typeof(Training.ILibraryAccess) : typeof(Runtime.ILibraryAccess), access);
            }
            if (!listener.IsListening)
            {
                listener.Start();
                new Thread(Listen) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (System.Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                // A thread each, so that long calls never wait for the thread pool.
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            response.AddHeader("X-Service-Id", id);
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                if (path[0] == "")
                {
                    Answer(response, 200, "text/xml", Encoding.UTF8.GetBytes($"<service id=\"{id}\" cloud=\"false\"/>"));
                    return;
                }
                KeyValuePair<Type, ILibraryAccess> area;
                bool served;
                lock (areas)
                {
                    served = areas.TryGetValue(path[0], out area);
                }
                var call = served && path.Length == 2
                    ? new[] { area.Key }.Concat(area.Key.GetInterfaces()).Where(typeof(ILibraryAccess).IsAssignableFrom).SelectMany(i => i.GetMethods()).FirstOrDefault(m => m.Name == path[1])
                    : null;
                if (call == null)
                {
                    Answer(response, 404, "text/plain", Encoding.UTF8.GetBytes($"No call '{context.Request.Url.AbsolutePath}'."));
                    return;
                }
                var arguments = call.GetParameters().Select(p => Argument(p, context.Request)).ToArray();
                object result;
                try
                {
                    result = call.Invoke(area.Value, arguments);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                if (result is string text)
                {
                    Answer(response, 200, "text/xml", Encoding.UTF8.GetBytes(text));
                }
                else if (result is Stream stream)
                {
                    var body = new MemoryStream();
                    stream.CopyTo(body);
                    Answer(response, 200, "application/octet-stream", body.ToArray());
                }
                else
                {
                    Answer(response, 204, null, new byte[0]);
                }
            }
            catch (System.Exception ex)
            {
                var status = ex is InvalidArgumentException ? 400 : ex is NotSupportedException ? 403 : ex is LogicException ? 409 : 500;
                response.AddHeader("X-Exception", ex.GetType().FullName);
                Answer(response, status, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private object Argument(ParameterInfo parameter, HttpListenerRequest request)
        {
            if (parameter.ParameterType == typeof(Stream))
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                body.Position = 0;
                return body;
            }
            var value = request.QueryString[parameter.Name];
            if (value == null)
            {
                if (parameter.HasDefaultValue)
                {
                    return parameter.DefaultValue;
                }
                throw new InvalidArgumentException($"Missing argument '{parameter.Name}'.");
            }
            if (parameter.ParameterType == typeof(WorkspaceName))
            {
                return new WorkspaceName(value);
            }
            try
            {
                return parameter.ParameterType.IsEnum
                    ? Enum.Parse(parameter.ParameterType, value, true)
                    : Convert.ChangeType(value, parameter.ParameterType, CultureInfo.InvariantCulture);
            }
            catch (System.Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new InvalidArgumentException($"Invalid value '{value}' for argument '{parameter.Name}'.");
            }
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            try
            {
                response.StatusCode = status;
                if (contentType != null)
                {
                    response.ContentType = contentType;
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (ObjectDisposedException)
            {
                // The listener already answered and closed it (Mono: 411 to a POST without a body).
            }
        }
    }
}
