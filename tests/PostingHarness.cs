using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
    /// A MessageHandler set up as Initialize sets it up after its licence check (which the
    /// licence stand-in refuses): phone-system events, pipe, PMS link to a fake PMS on a free
    /// loopback port, and the dial-code web server on a free port, its events wired per protocol
    /// </summary>
    public sealed class PostingHarness : IDisposable
    {
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        public readonly MessageHandler Handler;
        public readonly ManualResetEvent Pause = new ManualResetEvent(true);
        public readonly string PipeName = "HotelApp-" + Guid.NewGuid().ToString("N");
        public Socket Pms;
        private readonly List<byte> _received = new List<byte>();

        public PostingHarness(SuppProtocols protocol, params string[] parameters)
        {
            ServiceSetup.Init();
            ServiceSetup.ResetPhoneSystem();
            ReopenLogs();
            Handler = new MessageHandler();
            string wakeUps = Path.Combine(ServiceSetup.DataPath, "Data/WakeupCalls/Wakeup_Calls.xml");
            File.WriteAllText(wakeUps, "<WakeUpCalls />");
            PhoneSystem root = PhoneSystem.Root;
            root.GetParameterByName("HOTELWEBSERVPATH").Value = FreePort().ToString();
            for (int i = 0; i < parameters.Length; i += 2)
            {
                root.GetParameterByName(parameters[i]).Value = parameters[i + 1];
            }

            var fileMutex = new Mutex(false, "HotelApp");
            this["_fileLockMutex"] = fileMutex;
            this["_wakeUpCallsXmlPath"] = Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath);
            var pipe = new PipeServer { PipeName = "\\\\.\\pipe\\" + PipeName };
            pipe.MessageReceived += (PipeServer.MessageReceivedHandler)Delegate.CreateDelegate(typeof(PipeServer.MessageReceivedHandler), Handler, "_pipeServer_MessageReceived");
            pipe.Start();
            this["_pipeServer"] = pipe;
            this["_incompletePipeMess"] = string.Empty;
            root.Updated += Event("Root_Updated");
            root.Inserted += Event("Root_Updated");
            root.Deleted += Event("Root_Deleted");
            var voiceMail = new Dictionary<DN, VMBInformation>(new IEqDNComparer());
            var extDict = new Dictionary<string, Extension>();
            foreach (Extension ext in root.GetExtensions())
            {
                voiceMail.Add(ext, ext.VoiceMailBox);
                extDict.Add(ext.Number, ext);
            }
            this["_voiceMailDict"] = voiceMail;
            this["_extDict"] = extDict;
            Utilities.CurrentTenant = 0;
            this["_pbxConn"] = Utilities.CreatePbxConn();
            this["wakeUpDr"] = "800";
            this["_wakeupDrExists"] = true;
            var queue = new Queue();
            this["_messQueue"] = queue;
            int direction = root.GetParameterByName("HOTELMINIBARDIRECTION").Value.Equals("NumofItemsToCode") ? 1 : 0;
            this["_miniBarDirection"] = direction;
            object web = Activator.CreateInstance(Type("WebServer"), fileMutex, Pause, direction, extDict);
            this["_httpServer"] = web;
            this["_currProtocol"] = protocol;
            var sem = (Semaphore)this["_messQueueSem"];
            List<string> maidCodes;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            object conn;
            int port = FreePort();
            if (protocol == SuppProtocols.Fidelio)
            {
                listener.Start();
                conn = Activator.CreateInstance(Type("TCPClientConn"), "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, queue, protocol, sem);
                Wire("SendWakeUpAnsDelegate", "FiasSendWakeUpAnsw");
                Wire("SendMessWaitDelegate", "FiasNewVMessNotif");
                Wire("SendRegMess", "FiasSendExtLineCost");
                maidCodes = new List<string> { "1", "2", "3", "4", "5", "6" };
                WireEvent("MaidEvent", "FiasSendMaidCode");
                WireEvent("MinibarEvent", "FiasSendMinibar");
                this["_scheduledCostCalls"] = Activator.CreateInstance(typeof(ThreadSafeQueue<>).MakeGenericType(Type("SheduledCostCall")));
                Utilities.OpeDBConn();
                this["_callHistInt"] = Utilities.StringToInt(root.GetParameterByName("CALLHISTITERIVL").Value);
            }
            else
            {
                // the sender thread looks for a connected PMS every 10 s; quicker here
                Type("TCPServerCon").GetField("CheckForConnTimeout", Any).SetValue(null, 100);
                conn = Activator.CreateInstance(Type("TCPServerCon"), port, queue, sem);
                Wire("SendMessWaitDelegate", "SendMPmsNewMessNotif");
                Wire("SendRegMess", "SendMyPMSRegMessage");
                WireEvent("MaidEvent", "SendMaidCode");
                WireEvent("MinibarEvent", "SendMiniBarCode");
                maidCodes = new List<string> { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            }
            WireEvent("WakeUpEvent", "RegisterWakeUpCall");
            this["_maidCodes"] = maidCodes;
            this["_tcpConn"] = conn;
            Invoke(conn, "Initialize", Pause);
            this["_pmsLicLoadSucc"] = true;
            StartWebServer();

            if (protocol == SuppProtocols.Fidelio)
            {
                Assert.True(listener.Server.Poll(20000000, SelectMode.SelectRead), "the service did not connect to the PMS");
                Pms = listener.AcceptSocket();
                listener.Stop();
                Poll(() => (bool)Invoke(conn, "get_Connected"));
            }
            else
            {
                Pms = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Pms.Connect(IPAddress.Loopback, port);
            }
            Pms.ReceiveTimeout = 200;
        }

        public object this[string field]
        {
            get { return typeof(MessageHandler).GetField(field, Any).GetValue(Handler); }
            set { typeof(MessageHandler).GetField(field, Any).SetValue(Handler, value); }
        }

        public object Web
        {
            get { return this["_httpServer"]; }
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
            var args = new object[] { this["_maidCodes"], null, new[] { true } };
            Type("WebServer").GetMethod("Start").Invoke(Web, args);
            this["_miniBarCodes"] = args[1];
        }

        public object Call(string method, params object[] args)
        {
            return Invoke(Handler, method, args);
        }

        public static Type Type(string name)
        {
            return typeof(MessageHandler).Assembly.GetType("syleZa." + name);
        }

        public static object Invoke(object target, string method, params object[] args)
        {
            foreach (MethodInfo m in target.GetType().GetMethods(Any))
            {
                if (m.Name == method && m.GetParameters().Length == args.Length)
                {
                    return m.Invoke(target, args);
                }
            }
            throw new MissingMethodException(method);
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

        public string Get(string from, string to)
        {
            return Http("GET /?dr=800&from=" + from + "&to=" + to + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
        }

        /// <summary>
        /// Waits for the next STX..ETX frame the fake PMS receives, answering ENQ and each frame
        /// with ACK as a PMS of the TCXPMS protocol does; null when none comes in time
        /// </summary>
        public string NextFrame(int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            var buffer = new byte[1024];
            while (true)
            {
                int stx = _received.IndexOf(2), etx = stx < 0 ? -1 : _received.IndexOf(3, stx);
                if (etx > 0)
                {
                    string frame = Encoding.ASCII.GetString(_received.GetRange(stx + 1, etx - stx - 1).ToArray());
                    _received.RemoveRange(0, etx + 1);
                    if (this["_currProtocol"].Equals(SuppProtocols.TCXPMS))
                    {
                        Pms.Send(new byte[] { 6 });
                    }
                    return frame;
                }
                if (DateTime.Now > end)
                {
                    return null;
                }
                try
                {
                    int n = Pms.Receive(buffer);
                    for (int i = 0; i < n; i++)
                    {
                        if (buffer[i] == 5 && _received.IndexOf(2) < 0)
                        {
                            Pms.Send(new byte[] { 6 });
                        }
                        else
                        {
                            _received.Add(buffer[i]);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }
        }

        public static string MinibarLog
        {
            get { return ReadShared(Path.Combine(ServiceSetup.DataPath, "Data/Logs/Minibar.log")); }
        }

        public static string CallChargeLog
        {
            get { return ReadShared(Path.Combine(ServiceSetup.DataPath, "Data/Logs/CallCharge.log")); }
        }

        public static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static void Poll(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            PhoneSystem root = PhoneSystem.Root;
            root.Updated -= Event("Root_Updated");
            root.Inserted -= Event("Root_Updated");
            root.Deleted -= Event("Root_Deleted");
            Invoke(Web, "Disconnect");
            Invoke(this["_tcpConn"], "Disconnect");
            ((PipeServer)this["_pipeServer"]).CloseConnection();
            Pms.Close();
            ServiceSetup.ResetPhoneSystem();
        }

        /// <summary>
        /// A service stop earlier in this test process (CloseConnection) closes the static minibar
        /// and call-charge logs; opens them again as the static constructor does at start
        /// </summary>
        private static void ReopenLogs()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MessageHandler).TypeHandle);
            foreach (string name in new[] { "_miniBarLogWriter", "_callChargeLogWriter" })
            {
                FieldInfo field = typeof(MessageHandler).GetField(name, Any);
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

        private NotificationEventHandler Event(string method)
        {
            return (NotificationEventHandler)Delegate.CreateDelegate(typeof(NotificationEventHandler), Handler, method);
        }

        private void WireEvent(string name, string method)
        {
            EventInfo e = Type("WebServer").GetEvent(name);
            e.AddEventHandler(Web, Delegate.CreateDelegate(e.EventHandlerType, Handler, method));
        }

        private void Wire(string field, string method)
        {
            FieldInfo f = typeof(MessageHandler).GetField(field, Any);
            f.SetValue(Handler, Delegate.CreateDelegate(f.FieldType, Handler, method));
        }
    }
}
