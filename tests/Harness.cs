using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A MessageHandler set up as Initialize sets it up after its licence check (which refuses
    /// here): the fields it sets, the handlers it wires, a real TCPClientConn / TCPServerCon and
    /// PipeServer on a port and pipe of the test's own, and a loop that empties the message queue
    /// as Initialize's loop does
    /// </summary>
    public sealed class Harness : IDisposable
    {
        const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Service = typeof(MessageHandler).Assembly;
        public readonly MessageHandler Handler = NewHandler();
        public readonly int Port = FreePort();
        public readonly string PipeName = "HotelApp-" + Guid.NewGuid().ToString("N");
        public readonly TcpListener Pms;
        public readonly string WakeupFile = Path.Combine(ServiceSetup.DataPath, "Data/WakeupCalls/Wakeup_Calls.xml");
        readonly Queue _queue = new Queue();
        readonly Thread _loop;
        volatile bool _stop;

        /// <summary>
        /// Messages from the PMS interpreted so far
        /// </summary>
        public int Processed;

        static MessageHandler NewHandler()
        {
            ServiceSetup.Init();
            ServiceSetup.ResetPhoneSystem();
            return new MessageHandler();
        }

        public Harness(SuppProtocols protocol)
        {
            File.WriteAllText(WakeupFile, "<WakeUpCalls />");
            Set("_wakeUpCallsXmlPath", Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath));
            Set("_fileLockMutex", new Mutex(false));
            var pipe = new PipeServer { PipeName = "\\\\.\\pipe\\" + PipeName };
            pipe.MessageReceived += (PipeServer.MessageReceivedHandler)Delegate.CreateDelegate(typeof(PipeServer.MessageReceivedHandler), Handler, "_pipeServer_MessageReceived");
            pipe.Start();
            Set("_pipeServer", pipe);
            Set("_incompletePipeMess", string.Empty);
            PhoneSystem root = PhoneSystem.Root;
            var updated = (NotificationEventHandler)Delegate.CreateDelegate(typeof(NotificationEventHandler), Handler, "Root_Updated");
            root.Updated += updated;
            root.Inserted += updated;
            root.Deleted += (NotificationEventHandler)Delegate.CreateDelegate(typeof(NotificationEventHandler), Handler, "Root_Deleted");
            Set("_voiceMailDict", root.GetExtensions().ToDictionary(e => (DN)e, e => e.VoiceMailBox, new IEqDNComparer()));
            Set("_extDict", root.GetExtensions().ToDictionary(e => e.Number));
            Set("_ackUhlDict", new Dictionary<int, UHLLObj>());
            Utilities.CurrentTenant = 0;
            Set("_pbxConn", Utilities.CreatePbxConn());
            string dr = Settings["wakeup_DR"].Trim();
            Set("wakeUpDr", dr);
            Set("_wakeupDrExists", root.GetTenants()[0].GetIVRs().Any(i => i.Number == dr));
            Set("_messQueue", _queue);
            Set("_currProtocol", protocol);
            var sem = (Semaphore)Get("_messQueueSem");
            string interpret;
            if (protocol == SuppProtocols.TCXPMS)
            {
                // the sender waits 10 s between looks for a PMS connection; a test need not
                Service.GetType("syleZa.TCPServerCon").GetField("CheckForConnTimeout", F).SetValue(null, 200);
                Set("_tcpConn", New("TCPServerCon", Port, _queue, sem));
                interpret = "InterpretMyPmsMess";
                SetDelegate("SendMessWaitDelegate", "SendMPmsNewMessNotif");
                SetDelegate("SendRegMess", "SendMyPMSRegMessage");
            }
            else
            {
                Pms = new TcpListener(IPAddress.Loopback, Port);
                Pms.Start();
                Set("_tcpConn", New("TCPClientConn", Settings["ip_pms"], Port, _queue, protocol, sem));
                if (protocol == SuppProtocols.LodgicLink)
                {
                    interpret = "InterpretUHLLMess";
                    SetDelegate("SendMessWaitDelegate", "SendUHLLNewMessNotif");
                }
                else
                {
                    interpret = "InterPretFidelioMess";
                    SetDelegate("SendWakeUpAnsDelegate", "FiasSendWakeUpAnsw");
                    SetDelegate("SendMessWaitDelegate", "FiasNewVMessNotif");
                    SetDelegate("SendRegMess", "FiasSendExtLineCost");
                    Set("_scheduledCostCalls", Activator.CreateInstance(typeof(ThreadSafeQueue<>).MakeGenericType(Service.GetType("syleZa.SheduledCostCall"))));
                }
            }
            Set("_pmsLicLoadSucc", true);
            Get("_tcpConn").GetType().GetMethod("Initialize").Invoke(Get("_tcpConn"), new object[] { new ManualResetEvent(true) });
            MethodInfo interpretMess = typeof(MessageHandler).GetMethod(interpret, F);
            _loop = new Thread(() =>
            {
                while (!_stop)
                {
                    while (_queue.Count != 0 && sem.WaitOne(2000, false))
                    {
                        object obj = _queue.Dequeue();
                        sem.Release();
                        interpretMess.Invoke(Handler, new[] { obj });
                        Interlocked.Increment(ref Processed);
                    }
                    Thread.Sleep(50);
                }
            });
            _loop.IsBackground = true;
            _loop.Start();
        }

        public static Dictionary<string, string> Settings
        {
            get { return (Dictionary<string, string>)Service.GetType("syleZa.ConfigurationManager").GetProperty("AppSettings").GetValue(null); }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(Service.GetType("syleZa." + type), F, null, args, null);
        }

        public object Get(string field)
        {
            return typeof(MessageHandler).GetField(field, F).GetValue(Handler);
        }

        public void Set(string field, object value)
        {
            typeof(MessageHandler).GetField(field, F).SetValue(Handler, value);
        }

        void SetDelegate(string field, string method)
        {
            FieldInfo f = typeof(MessageHandler).GetField(field, F);
            f.SetValue(Handler, Delegate.CreateDelegate(f.FieldType, Handler, method));
        }

        public object Call(string method, params object[] args)
        {
            try
            {
                return typeof(MessageHandler).GetMethod(method, F).Invoke(Handler, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public Dictionary<string, DateTime> WakeUpCalls
        {
            get { return (Dictionary<string, DateTime>)Get("_wakeUpCalls"); }
        }

        public static Extension Ext(string number)
        {
            return PhoneSystem.Root.GetExtensions().First(e => e.Number == number);
        }

        /// <summary>
        /// The extension as written in the stand-in's data file
        /// </summary>
        public static System.Xml.XmlElement SavedExt(string number)
        {
            var doc = new System.Xml.XmlDocument();
            doc.Load(PhoneSystem.DataFile);
            return (System.Xml.XmlElement)doc.SelectSingleNode("//Extension[@Number='" + number + "']");
        }

        public static void WaitUntil(Func<bool> condition, int ms = 10000, Func<string> seen = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out" + (seen == null ? "" : ", seen: " + seen()));
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Accepts the service's connection to the fake PMS
        /// </summary>
        public Peer AcceptPms()
        {
            Assert.True(Pms.Server.Poll(15000000, SelectMode.SelectRead), "the service did not connect");
            return new Peer(Pms.AcceptSocket());
        }

        /// <summary>
        /// Connects a fake PMS to the service's TCXPMS port
        /// </summary>
        public Peer ConnectPms()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Port);
            return new Peer(socket);
        }

        public Peer ConnectPipe()
        {
            var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            client.Connect(5000);
            WaitForPipeClient((PipeServer)Get("_pipeServer"));
            return new Peer(client);
        }

        /// <summary>
        /// Waits until the pipe server has taken the client that connected in
        /// </summary>
        public static void WaitForPipeClient(PipeServer server)
        {
            var clients = (ICollection)typeof(PipeServer).GetField("_clients", F).GetValue(server);
            WaitUntil(() => clients.Count > 0);
        }

        public void Dispose()
        {
            _stop = true;
            _loop.Join(5000);
            // Disconnect aborts the link's threads; one aborted inside the logger's write would
            // leave the log file open and every later line lost, so the logger is held meanwhile
            lock (typeof(LoggerNet.Log).GetField("_lock", F).GetValue(null))
            {
                Get("_tcpConn").GetType().GetMethod("Disconnect").Invoke(Get("_tcpConn"), null);
            }
            ((PipeServer)Get("_pipeServer")).CloseConnection();
            if (Pms != null)
            {
                Pms.Stop();
            }
            ServiceSetup.ResetPhoneSystem();
        }
    }

    /// <summary>
    /// The other end of a link: a fake PMS socket or a pipe client; keeps all it has read
    /// </summary>
    public sealed class Peer : IDisposable
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        readonly Stream _stream;
        readonly StringBuilder _read = new StringBuilder();
        readonly Thread _reader;

        public Peer(Socket socket) : this(new NetworkStream(socket, true))
        {
        }

        public Peer(Stream stream)
        {
            _stream = stream;
            _reader = new Thread(() =>
            {
                var buffer = new byte[4096];
                int n;
                try
                {
                    while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (_read)
                        {
                            _read.Append(Latin1.GetString(buffer, 0, n));
                        }
                    }
                }
                catch (Exception)
                {
                }
                Closed = true;
            });
            _reader.IsBackground = true;
            _reader.Start();
        }

        public volatile bool Closed;

        public string Text
        {
            get { lock (_read) { return _read.ToString(); } }
        }

        public void Send(string text)
        {
            byte[] data = Latin1.GetBytes(text);
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        /// <summary>
        /// Waits until what was read holds the text, and returns all that was read
        /// </summary>
        public string WaitFor(string text, int ms = 10000)
        {
            Harness.WaitUntil(() => Text.Contains(text), ms, () => Text);
            return Text;
        }

        public void Clear()
        {
            lock (_read)
            {
                _read.Clear();
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
