using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Receives what a second instance of the GUI hands over (".vwsa" files to open) on the pipe
    /// "raltefen_&lt;process id&gt;": each connection carries one text, handed to the action.
    /// </summary>
    public class PipeServer
    {
        private readonly Action<string> received;
        private bool closed;

        public PipeServer(Action<string> received)
        {
            this.received = received;
        }

        public static string PipeName => "raltefen_" + Process.GetCurrentProcess().Id;

        /// <summary>
        /// Starts listening on a thread of its own.
        /// </summary>
        public void Listen()
        {
            closed = false;
            Accept();
        }

        /// <summary>
        /// Waits for a connection on a new pipe instance and reads it to its end. A sender keeps its
        /// connections open until it exits, so each connection gets a free instance for the next one.
        /// </summary>
        private void Accept()
        {
            var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
            new Thread(() =>
            {
                using (pipe)
                {
                    pipe.WaitForConnection();
                    if (closed)
                    {
                        return;
                    }
                    Accept();
                    var text = new MemoryStream();
                    try
                    {
                        pipe.CopyTo(text);
                    }
                    catch (IOException)
                    {
                        // The client went away.
                    }
                    if (!closed && text.Length > 0)
                    {
                        received(Encoding.UTF8.GetString(text.ToArray()));
                    }
                }
            }) { IsBackground = true, Name = PipeName }.Start();
        }

        /// <summary>
        /// Stops listening: the waiting pipe is woken by an empty connection.
        /// </summary>
        public void ClosePipe()
        {
            closed = true;
            try
            {
                using (var wake = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    wake.Connect(500);
                }
            }
            catch (System.Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                // Nothing was listening.
            }
        }
    }
}
