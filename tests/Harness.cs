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
    /// here): the fields it sets, the handlers it wires, a real TCPClientConn / TCPServerCon,
    /// PipeServer and dial-code WebServer on ports and a pipe of the test's own, a fake PMS on
    /// the link, and a loop that empties the message queue as Initialize's loop does
    /// </summary>
    public sealed class Harness : IDisposable
    {
        const BindingFlags F = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Service = typeof(MessageHandler).Assembly;
        public static readonly string WakeupFile = Path.Combine(ServiceSetup.DataPath, "Data/WakeupCalls/Wakeup_Calls.xml");
        public readonly MessageHandler Handler;
        public readonly int Port = FreePort();
        public readonly string PipeName = "HotelApp-" + Guid.NewGuid().ToString("N");
        readonly SuppProtocols _protocol;
        readonly TcpListener _listener;
        readonly Queue _queue = new Queue();
        readonly Thread _loop;
        volatile bool _stop;
        Peer _pms;

        /// <summary>
        /// Messages from the PMS interpreted so far
        /// </summary>
        public int Processed;

        /// <summary>
        /// Sets the phone-system parameters given as name, value pairs first; for Fidelio and
        /// LodgicLink waits until the service has connected to the fake PMS
        /// </summary>
        public Harness(SuppProtocols protocol, params string[] parameters)
        {
            ServiceSetup.Init();
            ServiceSetup.ResetPhoneSystem();
            ReopenLogs();
            Handler = new MessageHandler();
            _protocol = protocol;
            File.WriteAllText(WakeupFile, "<WakeUpCalls />");
            PhoneSystem root = PhoneSystem.Root;
            root.GetParameterByName("HOTELWEBSERVPATH").Value = FreePort().ToString();
            for (int i = 0; i < parameters.Length; i += 2)
            {
                root.GetParameterByName(parameters[i]).Value = parameters[i + 1];
            }
            Set("_wakeUpCallsXmlPath", Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath));
            var fileMutex = new Mutex(false, "HotelApp");
            Set("_fileLockMutex", fileMutex);
            var pipe = new PipeServer { PipeName = "\\\\.\\pipe\\" + PipeName };
            pipe.MessageReceived += (PipeServer.MessageReceivedHandler)Delegate.CreateDelegate(typeof(PipeServer.MessageReceivedHandler), Handler, "_pipeServer_MessageReceived");
            pipe.Start();
            Set("_pipeServer", pipe);
            Set("_incompletePipeMess", string.Empty);
            var updated = (NotificationEventHandler)Delegate.CreateDelegate(typeof(NotificationEventHandler), Handler, "Root_Updated");
            root.Updated += updated;
            root.Inserted += updated;
            root.Deleted += (NotificationEventHandler)Delegate.CreateDelegate(typeof(NotificationEventHandler), Handler, "Root_Deleted");
            Dictionary<string, Extension> extDict = root.GetExtensions().ToDictionary(e => e.Number);
            Set("_voiceMailDict", root.GetExtensions().ToDictionary(e => (DN)e, e => e.VoiceMailBox, new IEqDNComparer()));
            Set("_extDict", extDict);
            Set("_ackUhlDict", new Dictionary<int, UHLLObj>());
            Utilities.CurrentTenant = 0;
            Set("_pbxConn", Utilities.CreatePbxConn());
            string dr = Settings["wakeup_DR"].Trim();
            Set("wakeUpDr", dr);
            Set("_wakeupDrExists", root.GetTenants()[0].GetIVRs().Any(i => i.Number == dr));
            Set("_messQueue", _queue);
            int direction = root.GetParameterByName("HOTELMINIBARDIRECTION").Value.Equals("NumofItemsToCode") ? 1 : 0;
            Set("_miniBarDirection", direction);
            var pause = new ManualResetEvent(true);
            Set("_httpServer", New("WebServer", fileMutex, pause, direction, extDict));
            Set("_currProtocol", protocol);
            var sem = (Semaphore)Get("_messQueueSem");
            string interpret;
            int maidCodes = 0;
            if (protocol == SuppProtocols.TCXPMS)
            {
                // the sender waits 10 s between looks for a PMS connection; a test need not
                Service.GetType("syleZa.TCPServerCon").GetField("CheckForConnTimeout", F).SetValue(null, 100);
                Set("_tcpConn", New("TCPServerCon", Port, _queue, sem));
                interpret = "InterpretMyPmsMess";
                SetDelegate("SendMessWaitDelegate", "SendMPmsNewMessNotif");
                SetDelegate("SendRegMess", "SendMyPMSRegMessage");
                WireWebServer("SendMaidCode", "SendMiniBarCode");
                maidCodes = 9;
            }
            else
            {
                _listener = new TcpListener(IPAddress.Loopback, Port);
                _listener.Start();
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
                    WireWebServer("FiasSendMaidCode", "FiasSendMinibar");
                    maidCodes = 6;
                    Set("_scheduledCostCalls", Activator.CreateInstance(typeof(ThreadSafeQueue<>).MakeGenericType(Service.GetType("syleZa.SheduledCostCall"))));
                    Utilities.OpeDBConn();
                    Set("_callHistInt", Utilities.StringToInt(root.GetParameterByName("CALLHISTITERIVL").Value));
                }
            }
            Set("_maidCodes", Enumerable.Range(1, maidCodes).Select(c => c.ToString()).ToList());
            Set("_pmsLicLoadSucc", true);
            object conn = Get("_tcpConn");
            Invoke(conn, "Initialize", pause);
            StartWebServer();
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
            if (_listener != null)
            {
                Assert.True(_listener.Server.Poll(15000000, SelectMode.SelectRead), "the service did not connect");
                _pms = new Peer(_listener.AcceptSocket());
                WaitUntil(() => (bool)Invoke(conn, "get_Connected"));
            }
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

        public static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, F).GetValue(obj);
        }

        /// <summary>
        /// Calls the method of that name and number of parameters, throwing what it throws
        /// </summary>
        public static object Invoke(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethods(F).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public object Get(string field)
        {
            return Field(Handler, field);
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

        void WireWebServer(string maid, string minibar)
        {
            foreach (string[] wire in new[] { new[] { "MaidEvent", maid }, new[] { "MinibarEvent", minibar }, new[] { "WakeUpEvent", "RegisterWakeUpCall" } })
            {
                EventInfo e = Web.GetType().GetEvent(wire[0]);
                e.AddEventHandler(Web, Delegate.CreateDelegate(e.EventHandlerType, Handler, wire[1]));
            }
        }

        public object Call(string method, params object[] args)
        {
            return Invoke(Handler, method, args);
        }

        public Dictionary<string, DateTime> WakeUpCalls
        {
            get { return (Dictionary<string, DateTime>)Get("_wakeUpCalls"); }
        }

        public object Web
        {
            get { return Get("_httpServer"); }
        }

        public int WebPort
        {
            get { return (int)Invoke(Web, "get_WebPort"); }
        }

        public bool WebRunning
        {
            get { return (bool)Invoke(Web, "get_IsRunning"); }
        }

        /// <summary>
        /// What StartWebServer does behind its licence check
        /// </summary>
        public void StartWebServer()
        {
            var args = new object[] { Get("_maidCodes"), null, new[] { true } };
            Invoke(Web, "Start", args);
            Set("_miniBarCodes", args[1]);
        }

        /// <summary>
        /// Sets a parameter and reports the change as the phone system does
        /// </summary>
        public static void ChangeParameter(string name, string value)
        {
            Parameter p = PhoneSystem.Root.GetParameterByName(name);
            p.Value = value;
            PhoneSystem.Root.RaiseEvent("Updated", "PARAMETER", p);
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

        /// <summary>
        /// Checks "ext:xpath=value" against the stand-in's data file
        /// </summary>
        public static void AssertSaved(string expectations)
        {
            foreach (string e in expectations.Split(';'))
            {
                int colon = e.IndexOf(':'), equals = e.LastIndexOf('=');
                System.Xml.XmlNode node = SavedExt(e.Substring(0, colon)).SelectSingleNode(e.Substring(colon + 1, equals - colon - 1));
                string value = node == null ? string.Empty : node.Value;
                Assert.True(e.Substring(equals + 1) == value, e + " but was " + value);
            }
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

        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A log of the service's data folder, read while the service keeps it open
        /// </summary>
        public static string Log(string file)
        {
            return ReadShared(Path.Combine(ServiceSetup.DataPath, "Data/Logs/" + file));
        }

        public static string Rec(string record)
        {
            return "\u0002" + record + "\u0003";
        }

        /// <summary>
        /// The fake PMS: for Fidelio and LodgicLink the service's connection, accepted at the
        /// start; for TCXPMS connected to the service's port when first used
        /// </summary>
        public Peer Pms
        {
            get { return _pms ?? (_pms = ConnectPms()); }
        }

        /// <summary>
        /// Connects a (further) fake PMS to the service's TCXPMS port
        /// </summary>
        public Peer ConnectPms()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Port);
            return new Peer(socket);
        }

        /// <summary>
        /// Sends the records (STX and ETX added) from the fake PMS and waits until the service
        /// has interpreted them all; under TCXPMS also for an answer to each, which it returns
        /// </summary>
        public string Send(params string[] records)
        {
            int done = Processed;
            bool tcx = _protocol == SuppProtocols.TCXPMS;
            if (tcx)
            {
                Pms.Clear();
            }
            Pms.Send(string.Concat(records.Select(Rec)));
            WaitUntil(() => !tcx || Pms.Text.Length >= records.Length);
            // under TCXPMS a record answered NAK is not queued, nor is a NAM3
            int queued = tcx ? Pms.Text.Count(c => c == '\u0006') - records.Count(r => r.StartsWith("NAM3")) : records.Count(r => r.Contains("|"));
            WaitUntil(() => Processed >= done + queued);
            return Pms.Text;
        }

        /// <summary>
        /// Waits for the next STX..ETX frame the fake PMS receives, answering ENQ and, under
        /// TCXPMS, each frame with ACK as a PMS of that protocol does
        /// </summary>
        public string NextFrame()
        {
            return Pms.NextFrame(_protocol == SuppProtocols.TCXPMS);
        }

        /// <summary>
        /// Sends a raw request to the web server and returns all it answers until it closes
        /// </summary>
        public string Http(string request, int port = 0)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port == 0 ? WebPort : port);
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                byte[] data = Encoding.ASCII.GetBytes(request);
                stream.Write(data, 0, data.Length);
                var answer = new MemoryStream();
                stream.CopyTo(answer);
                return Encoding.ASCII.GetString(answer.ToArray());
            }
        }

        /// <summary>
        /// The IVR's request for a code dialled from a room
        /// </summary>
        public string Dial(string from, string to)
        {
            return Http("GET /?dr=800&from=" + from + "&to=" + to + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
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
            var clients = (ICollection)Field(server, "_clients");
            WaitUntil(() => clients.Count > 0);
        }

        /// <summary>
        /// A service stop earlier in this test process (CloseConnection) closes the static minibar
        /// and call-charge logs; opens them again as the static constructor does at start
        /// </summary>
        static void ReopenLogs()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MessageHandler).TypeHandle);
            foreach (string name in new[] { "_miniBarLogWriter", "_callChargeLogWriter" })
            {
                FieldInfo field = typeof(MessageHandler).GetField(name, F);
                var writer = (StreamWriter)field.GetValue(null);
                if (writer == null || writer.BaseStream == null)
                {
                    string path = Path.Combine(Utilities.AppDataPath, name == "_miniBarLogWriter" ? Utilities.MinibarLogPath : Utilities.CallChargeLogPath);
                    writer = new StreamWriter(File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite));
                    writer.BaseStream.Seek(0, SeekOrigin.End);
                    field.SetValue(null, writer);
                }
            }
        }

        public void Dispose()
        {
            _stop = true;
            _loop.Join(5000);
            // Disconnect aborts the link's and the web server's threads; one aborted inside the
            // logger's write would leave the log file open and every later line lost, so the
            // logger is held meanwhile
            lock (typeof(LoggerNet.Log).GetField("_lock", F).GetValue(null))
            {
                Invoke(Web, "Disconnect");
                Invoke(Get("_tcpConn"), "Disconnect");
            }
            ((PipeServer)Get("_pipeServer")).CloseConnection();
            if (_pms != null)
            {
                _pms.Dispose();
            }
            if (_listener != null)
            {
                _listener.Stop();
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
        int _next;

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

        /// <summary>
        /// Waits for the next STX..ETX frame after those taken before; answers each ENQ outside a
        /// frame with ACK, and the frame too when asked to
        /// </summary>
        public string NextFrame(bool ack)
        {
            string frame = null;
            Harness.WaitUntil(() =>
            {
                string text = Text;
                for (; _next < text.Length && text[_next] != '\u0002'; _next++)
                {
                    if (text[_next] == '\u0005')
                    {
                        Send("\u0006");
                    }
                }
                int etx = _next < text.Length ? text.IndexOf('\u0003', _next) : -1;
                if (etx > 0)
                {
                    frame = text.Substring(_next + 1, etx - _next - 1);
                    _next = etx + 1;
                }
                return frame != null;
            }, 10000, () => Text);
            if (ack)
            {
                Send("\u0006");
            }
            return frame;
        }

        public void Clear()
        {
            lock (_read)
            {
                _read.Clear();
                _next = 0;
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
