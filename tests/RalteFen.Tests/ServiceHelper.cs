/*
 * Drives the service executable as a child process for end-to-end tests and exchanges HTTP with
 * it. Start launches the program, through mono when the tests themselves run on Mono, and collects
 * stdout and stderr lines into a caller-owned StringBuilder. Every append and read of that builder
 * takes a lock on it, so WaitFor and Read can poll it while the process is still writing. Run
 * wraps Start for one-shot invocations, and Interrupt stops a long-running service. FreeAddress
 * and TemporaryDirectory supply a port and a workspace folder, and Send, PostWithoutBody and Text
 * issue requests against the running service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalteFen.Tests
{
    /// <summary>
    /// Runs the service's program as the README starts it, and talks to it over HTTP.
    /// </summary>
    internal static class ServiceHelper
    {
        /// <summary>
        /// Shared by every test; Send blocks on its tasks with .Result instead of awaiting them.
        /// </summary>
        public static readonly HttpClient Http = new HttpClient();

        public static string FreeAddress()
        {
            // Port 0 lets the operating system pick an unused port. The listener is stopped at
            // once so the service can bind that port, and the trailing slash lets callers append
            // paths such as "runtime/ListWorkspaces".
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://localhost:{port}/";
        }

        public static string TemporaryDirectory()
        {
            // A GUID in "N" format (32 hex digits, no dashes) gives each call its own new, empty
            // directory.
            var path = Path.Combine(Path.GetTempPath(), "raltefen-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Starts the service; its output is gathered in the returned builder.
        /// </summary>
        public static Process Start(StringBuilder output, params string[] args)
        {
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalteFen.Service.exe");
            // The Mono.Runtime type exists only under Mono, where the .exe is passed as an
            // argument to the mono launcher instead of being run directly.
            var mono = Type.GetType("Mono.Runtime") != null;
            // Arguments are joined with single spaces and not quoted, so no single argument may
            // contain a space; only the program path is quoted, and only in the mono form.
            var info = new ProcessStartInfo(mono ? "mono" : program, (mono ? "\"" + program + "\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var process = Process.Start(info);
            // Both streams feed one builder under a lock because their handlers can fire on
            // different threads. At end of stream a.Data is null, which AppendLine adds as an
            // empty line.
            DataReceivedEventHandler gather = (o, a) => { lock (output) { output.AppendLine(a.Data); } };
            process.OutputDataReceived += gather;
            process.ErrorDataReceived += gather;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Runs the service to its end and returns its output.
        /// </summary>
        public static string Run(params string[] args)
        {
            var output = new StringBuilder();
            var process = Start(output, args);
            process.StandardInput.Close();
            // Waits 60 s and then kills. The second, unbounded WaitForExit also lets the
            // asynchronous readers finish, so Read sees the last lines.
            if (!process.WaitForExit(60000))
            {
                process.Kill();
            }
            process.WaitForExit();
            return Read(output);
        }

        public static void WaitFor(StringBuilder output, string text)
        {
            // Polls every 100 ms for at most 600 tries, about 60 s. On timeout it returns quietly,
            // and the caller's next assertion reports the failure.
            for (int i = 0; i < 600 && !Read(output).Contains(text); i++)
            {
                Thread.Sleep(100);
            }
        }

        public static string Read(StringBuilder output)
        {
            lock (output)
            {
                return output.ToString();
            }
        }

        /// <summary>
        /// Ctrl-C as the service sees it when its input is redirected.
        /// </summary>
        public static void Interrupt(Process process)
        {
            // Sends SIGINT through the kill command, so it needs a system that provides one. The
            // process gets 30 s before a hard kill, and the final wait lets the output readers
            // drain.
            Process.Start("kill", "-INT " + process.Id).WaitForExit();
            if (!process.WaitForExit(30000))
            {
                process.Kill();
            }
            process.WaitForExit();
        }

        public static HttpResponseMessage Send(HttpMethod method, string url, string body = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                // ByteArrayContent carries a Content-Length but no Content-Type header.
                request.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(body));
            }
            return Http.SendAsync(request).Result;
        }

        /// <summary>
        /// A POST with no body and no Content-Length, as the README's `curl -X POST` sends it; returns the status line.
        /// </summary>
        public static string PostWithoutBody(string url)
        {
            var uri = new Uri(url);
            using (var client = new TcpClient(uri.Host, uri.Port))
            using (var stream = client.GetStream())
            {
                // Connection: close has the server end the connection after replying. Only the
                // first line, the status line such as "HTTP/1.1 411 Length Required", is read.
                var request = Encoding.ASCII.GetBytes($"POST {uri.PathAndQuery} HTTP/1.1\r\nHost: {uri.Authority}\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                return new StreamReader(stream).ReadLine();
            }
        }

        public static string Text(this HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;
    }
}
