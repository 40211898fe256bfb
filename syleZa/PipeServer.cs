/*
 * Runs a named-pipe server on a background thread. Each accepted connection joins a shared client
 * list and gets its own background reader thread. That thread raises MessageReceived with the
 * UTF-8 text of every Read, and removes and disposes the client when it disconnects or the read
 * fails. SendMessage writes to every listed client under the same lock, so a broadcast never meets
 * a client halfway through being added or removed. PipeName must be set before Start, since the
 * listener derives the pipe name from it. CloseConnection clears the running flag first, so the
 * errors it causes in blocked waits and reads are not logged.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using LoggerNet;

namespace syleZa
{
    /// <summary>
    /// The service's end of the named pipe to the web UI: accepts clients, raises MessageReceived
    /// for the text each one writes and sends messages to every connected client
    /// </summary>
    public class PipeServer
    {
        /// <summary>
        /// Handlers run on the client's own reader thread, not on the thread that called Start.
        /// </summary>
        public delegate void MessageReceivedHandler(Client client, string message);

        public event MessageReceivedHandler MessageReceived;

        /// <summary>
        /// A connected client
        /// </summary>
        public class Client
        {
            public NamedPipeServerStream Stream;
        }

        /// <summary>
        /// One Read returns at most this many bytes, so a longer write reaches the handlers as
        /// several messages.
        /// </summary>
        private const int BufferSize = 4096;
        private readonly List<Client> _clients = new List<Client>();
        private Thread _listenThread;
        /// <summary>
        /// The instance currently blocked in WaitForConnection, kept so CloseConnection can dispose
        /// it and end that wait.
        /// </summary>
        private NamedPipeServerStream _waiting;
        /// <summary>
        /// Volatile because the listener and reader threads poll it while CloseConnection clears it
        /// from another thread.
        /// </summary>
        private volatile bool _running;

        /// <summary>
        /// Gets or sets the pipe name, as \\.\pipe\name
        /// </summary>
        public string PipeName { get; set; }

        public void Start()
        {
            _running = true;
            _listenThread = new Thread(ListenForClients);
            _listenThread.IsBackground = true;
            _listenThread.Start();
        }

        private void ListenForClients()
        {
            // The stream constructor wants only the part after the last backslash, so
            // \\.\pipe\HotelApp gives HotelApp; a name without backslashes gives LastIndexOf -1
            // and is used whole.
            string name = PipeName.Substring(PipeName.LastIndexOf('\\') + 1);
            while (_running)
            {
                try
                {
                    // MaxAllowedServerInstances lets each pass create a fresh instance for the
                    // next client while earlier ones stay connected; the pass then blocks until a
                    // client connects.
                    var stream = _waiting = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    stream.WaitForConnection();
                    var client = new Client { Stream = stream };
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    var readThread = new Thread(Read);
                    readThread.IsBackground = true;
                    readThread.Start(client);
                }
                catch (Exception e)
                {
                    // After CloseConnection the disposed waiting stream makes WaitForConnection
                    // throw and the loop simply ends; other failures are logged and retried after
                    // one second, so a lasting error does not spin.
                    if (_running)
                    {
                        Log.Error("Error when waiting for a pipe client");
                        Log.Exception(e);
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        private void Read(object obj)
        {
            var client = (Client)obj;
            var buffer = new byte[BufferSize];
            try
            {
                int read;
                // Read returns 0 when the client closes its end, which ends the loop without an
                // exception.
                while ((read = client.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (MessageReceived != null)
                    {
                        // Bytes are decoded per Read, so the handler gets exactly one chunk's
                        // text.
                        MessageReceived(client, Encoding.UTF8.GetString(buffer, 0, read));
                    }
                }
            }
            catch (Exception e)
            {
                if (_running)
                {
                    Log.Debug("Pipe client read ended: " + e.Message);
                }
            }
            // Reached after both a clean close and a failure, so the client always leaves the list
            // and its stream is disposed.
            lock (_clients)
            {
                _clients.Remove(client);
            }
            client.Stream.Dispose();
        }

        /// <summary>
        /// Writes the message to every connected client
        /// </summary>
        public void SendMessage(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            // The lock keeps the list fixed during the loop; a failed write is logged and the
            // remaining clients still get the message.
            lock (_clients)
            {
                foreach (Client client in _clients)
                {
                    try
                    {
                        client.Stream.Write(data, 0, data.Length);
                        client.Stream.Flush();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error when writing to a pipe client");
                        Log.Exception(e);
                    }
                }
            }
        }

        public void CloseConnection()
        {
            // Cleared before disposing, so the threads that fail as a result see it and exit
            // quietly.
            _running = false;
            if (_waiting != null)
            {
                _waiting.Dispose();
            }
            lock (_clients)
            {
                foreach (Client client in _clients)
                {
                    client.Stream.Dispose();
                }
                _clients.Clear();
            }
        }
    }
}
