/*
 * Connects a hotel PMS link to the phone system. PMS messages become extension changes: check-in,
 * check-out, names, call restriction, status and message-waiting. Phone-system events and
 * web-server dial codes go back to the PMS as messages: voice-mail counts, call charges, minibar
 * and maid codes, and wake-up answers. Initialize runs on its own thread: it loads the licence,
 * settings and saved wake-up calls, waits for the configuration server, binds one of three handler
 * sets (LodgicLink, Fidelio, or the listening server protocol) and then loops, draining the queue
 * the TCP connection fills and checking wake-up calls. Phone-system events and pipe reads arrive
 * on other threads and share with the loop the extension caches (locked), the wake-up tables
 * (coordinated through _pipeSignaled) and the XML wake-up file (named mutex). CloseConnection ends
 * the loop and releases the connections and log files.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using TCX.Configuration;
using TCX.PBXAPI;
using System.IO;
using System.Xml;
using System.Collections;
using System.Data;
using System.Globalization;
using Npgsql;

namespace syleZa
{
    /// <summary>
    /// Holds all state for one running service. Initialize must run first, because it creates the
    /// caches, connections and delegate bindings that the event handlers and senders below depend
    /// on.
    /// </summary>
    public class MessageHandler
    {
        #region Members

        /// <summary>
        /// Condition of the main loop in Initialize. It is volatile because CloseConnection clears
        /// it from another thread, and the loop only tests it once per pass.
        /// </summary>
        public volatile bool _running = true;
        /// <summary>
        /// One-argument handler shape. It is used both for interpreting a dequeued PMS message and
        /// for new-voice-mail notifications, where the argument is the Extension whose mailbox
        /// changed.
        /// </summary>
        private delegate void InterpretMessDel(Object obj);
        /// <summary>
        /// Call-charge handler: it receives the elapsed seconds, the DN to charge, and the time the
        /// connection last changed status.
        /// </summary>
        private delegate void SendRegMessDel(int time, DN dn, DateTime answTime);
        /// <summary>
        /// Wake-up result handler: it receives the extension number, the scheduled wake-up time and
        /// whether the call went unanswered. Only Fidelio binds it.
        /// </summary>
        private delegate void WakeUpAnsDel(string extNo, DateTime date, bool failed);
        /// <summary>
        /// The protocol-specific handlers below are bound in Initialize. Any of them can stay null
        /// for a protocol without that feature, so every caller tests for null before invoking.
        /// </summary>
        private InterpretMessDel SendMessWaitDelegate;
        private WakeUpAnsDel SendWakeUpAnsDelegate;
        private SendRegMessDel SendRegMess;
        /// <summary>
        /// Set by the main loop only while CheckWakeUpCalls runs. The pipe handler sleeps in 100 ms
        /// steps until it is cleared, so pipe edits to _wakeUpCalls do not interleave with a check
        /// pass.
        /// </summary>
        public volatile bool _pipeSignaled = false;
        /// <summary>
        /// Binary semaphore passed with _messQueue to the TCP connection's constructor. The main
        /// loop holds it only around each Dequeue.
        /// </summary>
        private Semaphore _messQueueSem = new Semaphore(1, 1);
        /// <summary>
        /// Makes sure the database-swap request (DR) goes out at most once per process, on the
        /// first LA after start-up.
        /// </summary>
        private bool isDatabaseSwapAlreadyRequested = false;
        /// <summary>
        /// True only when the licence enables the PMS part. All of Root_Deleted, the voice-mail
        /// branch of Root_Updated and the web-server parameter handling skip their work while it is
        /// false.
        /// </summary>
        private bool _pmsLicLoadSucc = false;
        /// <summary>
        /// Whether an IVR whose number equals wakeUpDr was found in the current tenant. While
        /// false, CheckWakeUpCalls searches again before each due call, so a DR added later is
        /// picked up without a restart.
        /// </summary>
        private bool _wakeupDrExists;
        /// <summary>
        /// Last posting sequence number used for PS messages. Interlocked.Increment raises it, so
        /// the first posting gets 1 and two senders never get the same value.
        /// </summary>
        private int _seqNo;
        /// <summary>
        /// Seconds that a call-charge lookup waits, plus 30, before it reads the call history. The
        /// CALLHISTITERIVL parameter sets it; the default 60 gives a 90 s wait.
        /// </summary>
        private int _callHistInt = 60;
        /// <summary>
        /// 0 when a minibar dial code lists article then count, 1 when it lists count then article.
        /// Both minibar senders use it as the start index of their loop over the code parts.
        /// </summary>
        private int _miniBarDirection = 0;
        /// <summary>
        /// Inbound PMS messages. The TCP connection fills it and the main loop drains it. It exists
        /// only when the PMS address and port were valid at start-up.
        /// </summary>
        Queue _messQueue;
        /// <summary>
        /// Maps a posting sequence number to what was posted, so a later PA reply can be routed to
        /// the minibar or the call-charge log. Every access locks the map itself.
        /// </summary>
        private Dictionary<int, SequenceDescriptor> sequenceDescriptorMap = new Dictionary<int, SequenceDescriptor>();
        /// <summary>
        /// Last seen voice-mail box info per extension, keyed with IEqDNComparer. Root_Updated
        /// compares the stored New count with the fresh one to decide whether a notification is
        /// due.
        /// </summary>
        private Dictionary<DN, TCX.Configuration.VMBInformation> _voiceMailDict;
        /// <summary>
        /// Extension cache keyed by number. Lookups go through FindExtension, and every change goes
        /// through a lock on this dictionary.
        /// </summary>
        private Dictionary<string, Extension> _extDict;
        /// <summary>
        /// Number of the IVR that wake-up calls are connected to. It comes from the wakeup_DR
        /// setting, and the WAKEUPDR parameter replaces it at run time.
        /// </summary>
        private string wakeUpDr;
        /// <summary>
        /// Pending wake-up time per extension number, mirrored in the XML file at
        /// _wakeUpCallsXmlPath. A call is placed once its time is not later than now, and the entry
        /// is then removed.
        /// </summary>
        Dictionary<string, DateTime> _wakeUpCalls = new Dictionary<string, DateTime>();
        /// <summary>
        /// Deadline per extension by which a placed wake-up call must be answered: call time plus
        /// the extension's no-answer timeout plus 30 s. An entry still present after its deadline
        /// is reported as a failed call.
        /// </summary>
        Dictionary<string, DateTime> _finishedWakeUpCalls = new Dictionary<string, DateTime>();
        /// <summary>
        /// Scheduled wake-up time per extension for calls placed but not yet answered; this time is
        /// sent back to the PMS in the wake-up answer. Entries are added and removed together with
        /// _finishedWakeUpCalls.
        /// </summary>
        Dictionary<string, DateTime> _unansweredWakeUpCalls = new Dictionary<string, DateTime>();
        /// <summary>
        /// Holds one leg of an external call by CallID until its partner leg is deleted, so the
        /// charge can be put on the extension. Past 800 entries it is emptied at once.
        /// </summary>
        Dictionary<int, DN> _finishedCallsDict = new Dictionary<int, DN>();
        private string _wakeUpCallsXmlPath;
        /// <summary>
        /// Text after the last '#' of a pipe read. It is put in front of the next read, so a record
        /// split across two reads is parsed whole.
        /// </summary>
        private string _incompletePipeMess;
        PBXConnection _pbxConn;
        ITCPConn _tcpConn;
        ITCPConn _voiceMailConn;
        WebServer _httpServer;
        PipeServer _pipeServer;
        /// <summary>
        /// Named system mutex around every read-modify-write of the wake-up XML file. The same
        /// object is handed to the web server, which edits that file too.
        /// </summary>
        private Mutex _fileLockMutex;
        /// <summary>
        /// Outgoing LodgicLink messages that wait for an acknowledgement, keyed by transaction
        /// number. An ACK removes the entry and a NACK resends it.
        /// </summary>
        Dictionary<int, UHLLObj> _ackUhlDict;
        SuppProtocols _currProtocol;
        /// <summary>
        /// Append-mode writers shared by all instances. They are opened once in the static
        /// constructor and closed in CloseConnection.
        /// </summary>
        private static StreamWriter _miniBarLogWriter, _callChargeLogWriter;
        /// <summary>
        /// Minibar article codes, each mapped to the text logged in brackets beside the code. The
        /// web server's Start fills it. A lookup of an unknown code throws, which aborts the
        /// minibar sender in progress.
        /// </summary>
        private Dictionary<string, string> _miniBarCodes;
        /// <summary>
        /// Call-charge lookups that wait until their CheckDbTime. CheckWakeUpCalls drains them from
        /// the front. The queue exists only for SuppProtocols.Fidelio.
        /// </summary>
        private ThreadSafeQueue<SheduledCostCall> _scheduledCostCalls;
        /// <summary>
        /// Loaded at the start of Initialize. Its hotel and PMS checks gate start-up and also every
        /// later web-server start through StartWebServer.
        /// </summary>
        cmStatus.Licence _licese = null;
        /// <summary>
        /// Maid codes the web server accepts, fixed per protocol: 1–6 for Fidelio, 1–9 for the
        /// server protocol, and none for LodgicLink.
        /// </summary>
        private List<String> _maidCodes;
        #endregion

        /// <summary>
        /// Runs once before the type is first used. It sets up logging from the app settings, with
        /// defaults for missing or empty values, and opens the minibar and call-charge logs for
        /// appending. A failure is logged and swallowed, so the log writers can remain null.
        /// </summary>
        static MessageHandler()
        {
            try
            {
                // Settings must be loaded before any of the AppSettings reads below.
                ConfigurationManager.InitSettings();

                string logName = ConfigurationManager.AppSettings["log_filename"];
                string logLevel = ConfigurationManager.AppSettings["log_level"];
                string logSize = ConfigurationManager.AppSettings["log_size"];
                if (logName == null || logName == String.Empty)
                {
                    logName = "elraLor.log";
                }
                if (logLevel == null || logLevel == String.Empty)
                {
                    logLevel = "65535";
                }
                if (logSize == null || logSize == String.Empty)
                {
                    logSize = "2048";
                }

                // The log file sits in the log folder inside the application data folder.
                logName = Path.Combine(Utilities.AppDataPath, Path.Combine(Utilities.LogPath, logName));

                LoggerNet.Log.Init(logName, LoggerNet.Log.Severity.ALL, 65535);

                // The configured level replaces the level given to Init, and the configured size
                // limit applies from here on.
                LoggerNet.Log.SetSeverityLevel(LoggerNet.Log.Severity.ALL, Utilities.StringToInt(logLevel));
                LoggerNet.Log.mMaxSize = Utilities.StringToInt(logSize);

                LoggerNet.Log.Info("Log version: " + Utilities.sVersion);

                // FileShare.ReadWrite lets other processes open the log while this writer holds
                // it. OpenOrCreate plus the seek to the end makes each later write append rather
                // than overwrite.
                Stream miniBarLogFileStream = File.Open(Path.Combine(Utilities.AppDataPath, Utilities.MinibarLogPath), System.IO.FileMode.OpenOrCreate,
                    System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                _miniBarLogWriter = new StreamWriter(miniBarLogFileStream);
                _miniBarLogWriter.BaseStream.Seek(0, SeekOrigin.End);

                Stream chargeLogFileStream = File.Open(Path.Combine(Utilities.AppDataPath, Utilities.CallChargeLogPath), System.IO.FileMode.OpenOrCreate,
                    System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                _callChargeLogWriter = new StreamWriter(chargeLogFileStream);
                _callChargeLogWriter.BaseStream.Seek(0, SeekOrigin.End);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while initializing the logs");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Thread body of the service: start-up, then the message loop until _running is cleared.
        /// obj must be a Pair whose FirstObj is the pause ManualResetEvent and whose SecObject is
        /// the WindowsService to stop on a fatal error. A failed licence check or an invalid PMS
        /// address returns and leaves the service running. Any exception stops the service.
        /// </summary>
        public void Initialize(Object obj)
        {
            try
            {
                // Bound below to the protocol's parser. The main loop calls it once for each
                // dequeued message.
                InterpretMessDel InterpretMess = null;

                //init license
                _licese = new cmStatus.Licence();

                string licFilePath = Path.Combine(Utilities.AppDataPath, Utilities.LicPath);

                _licese.LoadLicenceFile(licFilePath);

                // Start-up requires a hotel product with hotel enabled. Otherwise nothing else is
                // set up, including the pipe and the event subscriptions.
                if (_licese == null || !_licese.isHotelProduct() || (_licese.isHotelProduct() && !_licese.isHotelEnabled()))
                {
                    LoggerNet.Log.Info("License load failed");
                    return;
                }

                //init telephony API settings
                LoggerNet.Log.Info("Wake-up calls license load succeeded");

                TCX.Configuration.PhoneSystem.ApplicationName = "3cxHotelModule";

                // The INI file may override the configuration-server port, user and password.
                // Empty values leave the API defaults. A port that fails to parse sets 0, because
                // TryParse outputs 0 on failure.
                string fileName = Path.Combine(Utilities.AppPath, Utilities.MainIniFile);

                string confPort = Utilities.GetKeyValue("ConfService", "ConfPort", fileName);
                int port = 0;
                if (!String.IsNullOrEmpty(confPort))
                {
                    int.TryParse(confPort.Trim(), out port);
                    TCX.Configuration.PhoneSystem.CfgServerPort = port;
                }

                string confUser = Utilities.GetKeyValue("ConfService", "confUser", fileName);
                if (!String.IsNullOrEmpty(confUser))
                {
                    TCX.Configuration.PhoneSystem.CfgServerUser = confUser;
                }

                string confPass = Utilities.GetKeyValue("ConfService", "confPass", fileName);
                if (!String.IsNullOrEmpty(confPass))
                {
                    TCX.Configuration.PhoneSystem.CfgServerPassword = confPass;
                }

                //end init telephony api settings

                _wakeUpCallsXmlPath = Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath);

                try
                {
                    // The name makes the mutex system-wide, so every process that opens a mutex
                    // with this name shares the lock on the wake-up file.
                    _fileLockMutex = new Mutex(false, "HotelApp");
                    // Each child element with at least one attribute adds an entry: the first
                    // attribute's value is the extension and the inner text is the time in
                    // yyyy-MM-dd HH:mm. A duplicate extension or a malformed time throws and ends
                    // the load, and the entries read so far stay loaded.
                    _wakeUpCalls.Clear();

                    XmlDocument xDoc = new XmlDocument();
                    if (File.Exists(_wakeUpCallsXmlPath))
                    {
                        xDoc.Load(_wakeUpCallsXmlPath);
                        XmlNode nodeWakeUpCalls = xDoc.SelectSingleNode("WakeUpCalls");

                        foreach (XmlNode node in nodeWakeUpCalls.ChildNodes)
                        {
                            if (node.Attributes.Count > 0)
                            {
                                _wakeUpCalls.Add(node.Attributes[0].Value, DateTime.ParseExact
                                    (node.InnerText, "yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerNet.Log.Error("Error when loading the wake up calls:");
                    LoggerNet.Log.Error("Error message: " + e.Message);
                    LoggerNet.Log.Exception(e);
                }

                // The pipe starts before the phone system is reachable, so wake-up edits from the
                // pipe can arrive during the wait below.
                _pipeServer = new PipeServer();
                _pipeServer.PipeName = "\\\\.\\pipe\\HotelApp";
                _pipeServer.MessageReceived += _pipeServer_MessageReceived;
                _pipeServer.Start();

                _incompletePipeMess = String.Empty;

                LoggerNet.Log.Info("Wait for phoneSystem connection");
                bool phoneSysConnected = false;

                // Up to 20 failed attempts, 10 s apart, so start-up waits about 200 s at most
                // before it fails. Merely reading PhoneSystem.Root is the connectivity test.
                int retries = 0;
                do
                {
                    try
                    {
                        var root = PhoneSystem.Root;
                        phoneSysConnected = true;
                    }
                    catch
                    {
                        Thread.Sleep(10 * 1000);// 10 seconds
                        if (retries == 0)
                        {
                            LoggerNet.Log.Info("Configuration server not connected. Waiting for connection 3 mins");
                        }
                        retries++;
                    }
                } while (!phoneSysConnected && retries != 20);// 3 minutes

                // Reached only when every attempt failed. The outer catch then logs the error and
                // stops the service.
                if (retries == 20)
                {
                    throw new Exception("Configuration is not connected. Please check the configuration server connection");
                }
                LoggerNet.Log.Info("PhoneSystem connected");

                // Inserted shares the update handler, so a new object is handled like a changed
                // one.
                PhoneSystem.Root.Updated += Root_Updated;
                PhoneSystem.Root.Inserted += Root_Updated;
                PhoneSystem.Root.Deleted += Root_Deleted;

                // Both caches are filled from the full extension list once, and the event handlers
                // keep them current afterwards. A repeated number or extension would throw here
                // and stop the service.
                _voiceMailDict = new Dictionary<DN, TCX.Configuration.VMBInformation>(new IEqDNComparer());
                _extDict = new Dictionary<string, Extension>();

                Extension[] extensionArr = PhoneSystem.Root.GetExtensions();

                foreach (Extension ext in extensionArr)
                {
                    _voiceMailDict.Add(ext, ext.VoiceMailBox);
                    _extDict.Add(ext.Number, ext);
                }

                _ackUhlDict = new Dictionary<int, UHLLObj>();
                // The pause event gates each pass of the main loop and is shared with the web
                // server and the TCP connection.
                ManualResetEvent pause = (obj as Pair).FirstObj as ManualResetEvent;

                int currTenant = 0;

                //get tenant
                string tenantName = ConfigurationManager.AppSettings["tenant_name"];
                // The tenant whose name equals tenant_name becomes current. With no match, tenant
                // 0 stays current; CheckWakeUpCalls uses the same index when it searches for the
                // DR.
                TCX.Configuration.Tenant[] tenants = PhoneSystem.Root.GetTenants();
                Utilities.CurrentTenant = 0;
                for (currTenant = 0; currTenant < tenants.Length; currTenant++)
                {
                    if (tenants[currTenant].Name.Equals(tenantName))
                    {
                        Utilities.CurrentTenant = currTenant;
                        break;
                    }
                }
                //end get tenant

                _pbxConn = Utilities.CreatePbxConn();
                // The wakeup_DR setting must be present: calling Trim on a missing value throws,
                // and the outer catch stops the service.
                wakeUpDr = ConfigurationManager.AppSettings["wakeup_DR"].Trim();

                // The DR number must match an IVR of the current tenant. Without such an IVR, each
                // due wake-up call is answered with err_wkdr on the pipe until a later search
                // finds the IVR.
                if (wakeUpDr != String.Empty)
                {
                    TCX.Configuration.Tenant t = PhoneSystem.Root.GetTenants()[Utilities.CurrentTenant];
                    IVR[] iVRs = t.GetIVRs();

                    foreach (IVR ivr in iVRs)
                    {
                        if (ivr.Number.Equals(wakeUpDr))
                        {
                            _wakeupDrExists = true;
                            break;
                        }
                    }
                    if (!_wakeupDrExists)
                    {
                        LoggerNet.Log.Error("Please configure the 'wakeup_DR' in section 'HotelService' from 3cxPhoneSystem.ini");
                        LoggerNet.Log.Info("The wakeup function will not work until you configure it and restart the service");
                    }
                }
                else
                {
                    LoggerNet.Log.Error("Please configure the 'wakeup_DR' in section 'HotelService' from 3cxPhoneSystem.ini");
                    LoggerNet.Log.Info("The wakeup function will not work until you configure it and restart the service");
                }

                // The PMS part, and with it the main loop, runs only when ip_pms is a valid IP and
                // port_pms a valid port. Otherwise Initialize returns, and CheckWakeUpCalls, which
                // only this loop calls, never runs.
                LoggerNet.Log.Trace("Initialize the tcp connection");

                // read from the conf file
                if (ConfigurationManager.AppSettings["ip_pms"] != String.Empty &&
                    ConfigurationManager.AppSettings["port_pms"] != String.Empty &&
                    Utilities.IsValidPort(ConfigurationManager.AppSettings["port_pms"]) &&
                    Utilities.IPValidatorRegex.IsMatch(ConfigurationManager.AppSettings["ip_pms"]))
                {
                    //init the pms server
                    _messQueue = new Queue();

                    // The minibar direction comes from the MinibarDirect parameter. Only the exact
                    // value NumofItemsToCode gives 1.
                    Parameter p = PhoneSystem.Root.GetParameterByName(ParameterDefinitions.MinibarDirect.Name);
                    if (p != null && p.Value.Equals("NumofItemsToCode"))
                    {
                        _miniBarDirection = 1;
                    }

                    // Created for every protocol, but started only when the PMS licence check
                    // below passes.
                    _httpServer = new WebServer(_fileLockMutex, pause, _miniBarDirection, _extDict);

                    // TCXPMS stays the protocol when the protocol setting is missing or is not an
                    // enum name. Enum.Parse throws in both cases, and the error is only logged.
                    _currProtocol = SuppProtocols.TCXPMS;
                    //check if the protocol is defined
                    try
                    {
                        _currProtocol = (SuppProtocols)Enum.Parse(typeof(SuppProtocols), ConfigurationManager.AppSettings["protocol"]);
                    }
                    catch (Exception e)
                    {
                        LoggerNet.Log.Error("An error occurred while trying to convert the protocol type to the enum`");
                        LoggerNet.Log.Error("Error message: " + e.Message);
                        LoggerNet.Log.Exception(e);
                    }

                    // The client protocols connect out to ip_pms:port_pms. Every other protocol
                    // listens on port_pms as a server, and ip_pms is then only validated.
                    if (_currProtocol == SuppProtocols.LodgicLink ||
                        _currProtocol == SuppProtocols.Fidelio)
                    {
                        _tcpConn = new TCPClientConn(ConfigurationManager.AppSettings["ip_pms"], Utilities.StringToInt
                            (ConfigurationManager.AppSettings["port_pms"]), _messQueue, _currProtocol, _messQueueSem);

                        // LodgicLink binds only parsing and new-message notification. It gets no
                        // call charges, no wake-up answers and no web-server events.
                        if (_currProtocol == SuppProtocols.LodgicLink)
                        {
                            InterpretMess = InterpretUHLLMess;
                            SendMessWaitDelegate = SendUHLLNewMessNotif;
                            _maidCodes = new List<String>();
                        }
                        else
                        {
                            // Fidelio binds the full set: wake-up answers, voice-mail counts, call
                            // charges queued for a database lookup, and the maid, minibar and
                            // wake-up events of the web server. The database connection and
                            // CALLHISTITERIVL serve the call-charge path.
                            InterpretMess = InterPretFidelioMess;
                            SendWakeUpAnsDelegate = FiasSendWakeUpAnsw;
                            SendMessWaitDelegate = FiasNewVMessNotif;
                            SendRegMess = FiasSendExtLineCost;
                            _maidCodes = new List<String>() { "1", "2", "3", "4", "5", "6" };
                            _httpServer.MaidEvent += FiasSendMaidCode;
                            _httpServer.MinibarEvent += FiasSendMinibar;
                            _httpServer.WakeUpEvent += RegisterWakeUpCall;
                            _scheduledCostCalls = new ThreadSafeQueue<SheduledCostCall>();
                            Utilities.OpeDBConn();

                            p = PhoneSystem.Root.GetParameterByName("CALLHISTITERIVL");
                            if (p != null)
                            {
                                _callHistInt = Utilities.StringToInt(p.Value);
                            }
                        }
                    }
                    else
                    {
                        // Server protocol: the PMS connects in. Maid and minibar codes use the
                        // fixed-width frames of SendMaidCode and SendMiniBarCode.
                        _tcpConn = new TCPServerCon(Utilities.StringToInt(ConfigurationManager.AppSettings["port_pms"]), _messQueue, _messQueueSem);
                        InterpretMess = InterpretMyPmsMess;
                        SendMessWaitDelegate = SendMPmsNewMessNotif;
                        SendRegMess = SendMyPMSRegMessage;
                        _httpServer.MaidEvent += SendMaidCode;
                        _httpServer.MinibarEvent += SendMiniBarCode;
                        _httpServer.WakeUpEvent += RegisterWakeUpCall;
                        _maidCodes = new List<String>() { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
                    }

                    // The PMS link and the web server start only with the PMS licence. Without it,
                    // the loop below still runs and still places wake-up calls.
                    if (_licese.isHotelEnabled() && _licese.isHotelPMS())
                    {
                        _tcpConn.Initialize(pause);

                        LoggerNet.Log.Info("PMS license load succeeded");
                        _pmsLicLoadSucc = true;
                        _httpServer.Start(_maidCodes, out _miniBarCodes);
                    }
                    else
                    {
                        LoggerNet.Log.Info("PMS license load failed");
                        _pmsLicLoadSucc = false;
                    }

                    int counter = 0;//we want to verify the callsInWakeUp each 5 sec

                    while (_running)
                    {
                        // counter grows by 500 per pass and resets at 5000, so wake-ups and due
                        // call charges are checked every tenth pass. Each pass sleeps 500 ms and
                        // also blocks on pause, so the real gap is at least 5 s and can
                        // be longer.
                        if (counter == 5000)
                        {
                            // _pipeSignaled brackets the check, so the pipe handler holds back its
                            // edits to _wakeUpCalls until the pass ends.
                            _pipeSignaled = true;
                            counter = 0;
                            CheckWakeUpCalls();
                            _pipeSignaled = false;
                        }

                        //empty the queue
                        while (_messQueue.Count != 0)
                        {
                            try
                            {
                                // The semaphore is held only for the Dequeue and is released
                                // before the message is interpreted, so the producer is not
                                // blocked while a message is handled. A 2 s timeout is followed by
                                // a 2 s sleep and another attempt.
                                if (_messQueueSem.WaitOne(2000, false))
                                {
                                    Object interpretObj = _messQueue.Dequeue();
                                    _messQueueSem.Release();
                                    InterpretMess(interpretObj);
                                }
                                else
                                {
                                    Thread.Sleep(2000);
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure here is logged and the drain goes on with the next
                                // message. Most failures inside the interpreters are already
                                // caught and logged there.
                                LoggerNet.Log.Error("Error when releasing the semaphore");
                                LoggerNet.Log.Error("Error message: " + e.Message);
                                LoggerNet.Log.Exception(e);
                            }
                        }
                        pause.WaitOne();
                        Thread.Sleep(500);
                        counter += 500;
                    }

                    // Reached after CloseConnection clears _running. The handlers are unhooked so
                    // that no further phone-system events arrive here.
                    LoggerNet.Log.Info("Message processing thread has been aborted");

                    PhoneSystem.Root.Updated -= Root_Updated;
                    PhoneSystem.Root.Inserted -= Root_Updated;
                    PhoneSystem.Root.Deleted -= Root_Deleted;
                }
                else
                {
                    LoggerNet.Log.Error("Error when initializing the Pms server");
                    LoggerNet.Log.Error("The IP or Port might be invalid");
                    return;
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred when initializing the service: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
                LoggerNet.Log.Debug("Server stopped on a critical exception");

                ((obj as Pair).SecObject as WindowsService).Stop();

                return;
            }
        }

        /// <summary>
        /// Handler for the web server's wake-up event. dialcode must start with 10 digits: yyMMdd,
        /// then HHmm. A shorter or invalid code throws to the caller. The time is acknowledged on
        /// the pipe, stored in _wakeUpCalls and written to the XML file. The result is false only
        /// for an unknown extension.
        /// </summary>
        private bool RegisterWakeUpCall(string dialcode, string extNo)
        {
            Extension dnExt = FindExtension(extNo);
            if (dnExt == null)
            {
                LoggerNet.Log.Info("The provided extension for wake-up time is invalid " + extNo);
                return false;
            }

            LoggerNet.Log.Info("Setting wake-up call for extension " + extNo);

            DateTime day = DateTime.ParseExact(dialcode.Substring(0, 6), "yyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
            DateTime hour = DateTime.ParseExact(dialcode.Substring(6, 4), "HHmm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
            // Seconds are forced to 0, so wake-up times from this path have minute precision.
            DateTime wakeUpTime = new DateTime(day.Year, day.Month, day.Day, hour.Hour, hour.Minute, 0);
            _pipeServer.SendMessage("ACK" + extNo + ";" + wakeUpTime.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo) + "#");

            _wakeUpCalls[extNo] = wakeUpTime;
            SaveWakeUpTime(extNo, wakeUpTime, true);
            return true;
        }

        /// <summary>
        /// Handles both Updated and Inserted events. VMBOXINFO changes become new-message
        /// notifications. Other Extension changes refresh the caches, Parameter changes retune
        /// run-time settings, and a connected MakeCall connection on an extension marks a pending
        /// wake-up call as answered. Any exception is logged and swallowed, so one bad event does
        /// not affect later ones.
        /// </summary>
        private void Root_Updated(object sender, NotificationEventArgs e)
        {
            try
            {
                if (_pmsLicLoadSucc && e.EntityName.Equals("VMBOXINFO"))
                {// send a new message arrived notification
                    LoggerNet.Log.Info("New message notification arrived");
                    Extension ext = e.ConfObject as Extension;
                    // 'contains' ends true when the extension was not cached yet or its New count
                    // changed. Other mailbox changes, such as a changed Total, send nothing.
                    bool contains = false;
                    lock (_voiceMailDict)
                    {
                        if (!_voiceMailDict.ContainsKey(ext))
                        {
                            _voiceMailDict[ext] = ext.VoiceMailBox;
                            contains = true;
                        }
                        else
                        {
                            if (_voiceMailDict[ext].New != ext.VoiceMailBox.New)
                            {
                                // Removing before assigning makes the fresh Extension object the
                                // stored key as well as the value, since an indexer write to an
                                // existing key keeps the old key object.
                                _voiceMailDict.Remove(ext);
                                _voiceMailDict[ext] = ext.VoiceMailBox;
                                contains = true;
                            }
                        }
                    }

                    if (contains)
                    {
                        // An extension whose first group is not in Utilities.ExistGroups gets no
                        // notification. One with no groups always gets it.
                        if (ext.Groups.Length > 0 && !Utilities.ExistGroups.Contains(ext.Groups[0].Name))
                        {
                            return;
                        }
                        if (SendMessWaitDelegate != null)
                        {
                            SendMessWaitDelegate(ext);
                        }
                    }
                }
                else
                {
                    // REGISTRATION events are skipped. Any other Extension change refreshes both
                    // caches with the event's object.
                    if (e.ConfObject != null && e.ConfObject is Extension && !e.EntityName.Equals("REGISTRATION"))
                    {
                        Extension ext = e.ConfObject as Extension;
                        //if the dictionaries contain the extensions in question, update the values

                        lock (_extDict)
                        {
                            if (_extDict.ContainsKey(ext.Number))
                            {
                                _extDict.Remove(ext.Number);
                            }
                            _extDict[ext.Number] = ext;
                        }
                        lock (_voiceMailDict)
                        {
                            if (_voiceMailDict.ContainsKey(ext))
                            {
                                _voiceMailDict.Remove(ext);
                            }
                            _voiceMailDict[ext] = ext.VoiceMailBox;
                        }
                    }
                    else
                    {
                        if (e.ConfObject is TCX.Configuration.Parameter)
                        {
                            TCX.Configuration.Parameter prm = e.ConfObject as TCX.Configuration.Parameter;

                            // Names not listed go to CheckWebSrvPrms, and only when the PMS
                            // licence passed and the web server exists.
                            switch (prm.Name)
                            {
                                case "CALLHISTITERIVL":
                                    if (Utilities.StringToInt(prm.Value) != _callHistInt)
                                    {
                                        // Adds the difference, so the field ends at the new value:
                                        // going from 60 to 120 adds 60. Lookups already queued
                                        // keep their old CheckDbTime.
                                        Interlocked.Add(ref _callHistInt, Utilities.StringToInt(prm.Value) - _callHistInt);
                                    }
                                    break;
                                case "3CXPMSIP":
                                    // The PMS IP parameter is forwarded to the connection through
                                    // SetConfIP.
                                    _tcpConn.SetConfIP(prm.Value);
                                    break;
                                case "WAKEUPDR":
                                    // The new DR number is used from the next due wake-up call on.
                                    // _wakeupDrExists keeps its value, and a search runs again
                                    // only while it is false.
                                    Interlocked.Exchange(ref wakeUpDr, prm.Value);
                                    break;
                                case "GROUPCHANGED":
                                    Utilities.ReloadGroups();
                                    break;
                                default:
                                    {
                                        if (_pmsLicLoadSucc && _httpServer != null)
                                        {
                                            CheckWebSrvPrms(prm);
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // A connected MakeCall connection on an extension with a pending
                            // wake-up call counts as the guest answering. The PMS gets a success
                            // answer and both tracking entries are dropped, so CheckWakeUpCalls
                            // will not report a failure later.
                            if (e.ConfObject is ActiveConnection && (e.ConfObject as ActiveConnection).DN is Extension &&
                                (e.ConfObject as ActiveConnection).ExternalParty.Equals("MakeCall"))
                            {
                                if ((e.ConfObject as ActiveConnection).Status == ConnectionStatus.Connected)
                                { //check if is a wake up call
                                    if (_unansweredWakeUpCalls.ContainsKey((e.ConfObject as ActiveConnection).DN.Number))
                                    {
                                        string num = (e.ConfObject as ActiveConnection).DN.Number;
                                        if (SendWakeUpAnsDelegate != null)
                                        {
                                            SendWakeUpAnsDelegate(num, _unansweredWakeUpCalls[num], false);
                                        }
                                        _finishedWakeUpCalls.Remove(num);
                                        _unansweredWakeUpCalls.Remove(num);
                                        LoggerNet.Log.Info("The wake-up call to extension " + num + " has succeed");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerNet.Log.Error("An exception occurred when receiving the update/insert mess OM: ");
                LoggerNet.Log.Error("Error message: " + ex.Message);
                LoggerNet.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Applies web-server parameter changes. Most cases first make sure the server runs,
        /// through StartWebServer without error logging, and then set the matching property.
        /// HOTELDIALCODEEN is the only case that can stop the server.
        /// </summary>
        private void CheckWebSrvPrms(TCX.Configuration.Parameter prm)
        {
            switch (prm.Name)
            {
                case "HOTELDIALCODEEN":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELDIALCODEEN", prm.Value));
                        // The value 0 stops a running server. Any other value starts a stopped
                        // server, with start errors logged.
                        if (_httpServer.IsRunning && prm.Value.Equals("0"))
                        {
                            _httpServer.Disconnect();
                        }
                        else if (!_httpServer.IsRunning && !prm.Value.Equals("0"))
                        {
                            StartWebServer(true);
                        }
                    }
                    break;
                case "USEHOTELMINIBAR":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "USEHOTELMINIBAR", prm.Value));
                        StartWebServer(false);

                        // The minibar options are reloaded only when the value differs from the
                        // one in use.
                        if (_httpServer.MiniBaropt != prm.Value)
                        {
                            _httpServer.LockReloadMBarOpts(prm.Value);
                        }
                        break;
                    }
                case "HOTELWEBSERVPATH":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELWEBSERVPATH", prm.Value));
                        // The value is read as a number and compared with WebPort. A different
                        // value disconnects the server and starts it again with errors logged.
                        if (_httpServer.WebPort != Utilities.StringToInt(prm.Value))
                        {
                            _httpServer.Disconnect();
                            StartWebServer(true);
                        }
                        break;
                    }
                case "HOTELACCESSCODE":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELACCESSCODE", prm.Value));
                        StartWebServer(false);
                        _httpServer.DialCode = prm.Value;
                    }
                    break;
                case "HOTELSUCCMEDIAFILE":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELSUCCMEDIAFILE", prm.Value));
                        StartWebServer(false);
                        _httpServer.SuccessMedia = prm.Value;
                    }
                    break;
                case "HOTELFAILEDMEDIAFILE":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELFAILEDMEDIAFILE", prm.Value));
                        StartWebServer(false);
                        _httpServer.FailedMedia = prm.Value;
                    }
                    break;
                case "HOTELMINIBARDIRECTION":
                    {
                        LoggerNet.Log.Info(String.Format("Prm changed {0} :{1}", "HOTELMINIBARDIRECTION", prm.Value));
                        StartWebServer(false);

                        // NumofItemsToCode gives 1 and any other value gives 0, the same rule
                        // Initialize applies.
                        int fromConfig = prm.Value.Equals("NumofItemsToCode") ? 1 : 0;

                        if (_miniBarDirection != fromConfig)
                        {
                            try
                            {
                                // The writer lock keeps web requests from reading the direction
                                // while it changes. If the lock times out, ApplicationException is
                                // raised, and the catch below sets the value anyway without the
                                // lock.
                                _httpServer.RWLock.AcquireWriterLock(WebServer.RWTimeOut);
                                try
                                {
                                    _miniBarDirection = prm.Value.Equals("NumofItemsToCode") ? 1 : 0;
                                    _httpServer.MiniBarDirection = _miniBarDirection;
                                }
                                finally
                                {
                                    _httpServer.RWLock.ReleaseWriterLock();
                                }
                            }
                            catch (ApplicationException e)
                            {
                                _miniBarDirection = prm.Value.Equals("NumofItemsToCode") ? 1 : 0;
                                _httpServer.MiniBarDirection = _miniBarDirection;
                                LoggerNet.Log.Error(String.Format("An exception occurred while updating the {0}", "HOTELMINIBARDIRECTION"));
                                LoggerNet.Log.Exception(e);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts the web server only when it is stopped and the licence allows the PMS part. The
        /// start call also refreshes _miniBarCodes.
        /// </summary>
        private void StartWebServer(bool logErrors)
        {
            if (!_httpServer.IsRunning && _licese.isHotelEnabled() && _licese.isHotelPMS())
            {
                _httpServer.Start(_maidCodes, out _miniBarCodes, logErrors);
            }
        }

        /// <summary>
        /// Handles Deleted events, and only when the PMS licence passed. A deleted extension leaves
        /// both caches. A deleted connection that was Connected drives call charging for external
        /// calls. Any exception is logged and swallowed.
        /// </summary>
        private void Root_Deleted(object sender, NotificationEventArgs e)
        {
            if (!_pmsLicLoadSucc)
            {
                return;
            }
            try
            {
                // VMBOXINFO deletions only log. REGISTRATION deletions fall through to the
                // connection checks, which ignore them because their object is not an
                // ActiveConnection.
                if (e.ConfObject != null && e.ConfObject is Extension && !e.EntityName.Equals("REGISTRATION") && !e.EntityName.Equals("VMBOXINFO"))
                {
                    Extension ext = e.ConfObject as Extension;

                    lock (_extDict)
                    {
                        if (_extDict.ContainsKey(ext.Number))
                        {
                            _extDict.Remove(ext.Number);
                        }
                    }
                    lock (_voiceMailDict)
                    {
                        if (_voiceMailDict.ContainsKey(ext))
                        {
                            _voiceMailDict.Remove(ext);
                        }
                    }
                }
                else
                {
                    if (e.EntityName.Equals("VMBOXINFO"))
                    {
                        LoggerNet.Log.Info("The VMBOX info was deleted for extension " + (e.ConfObject as Extension).Number);
                    }
                    else
                    {
                        // Only connections that were Connected when deleted count, so unanswered
                        // calls are never charged. LodgicLink binds no charge handler and stops
                        // here.
                        if (e.ConfObject is ActiveConnection && (e.ConfObject as ActiveConnection).Status == ConnectionStatus.Connected)
                        {
                            if (SendRegMess == null)
                            {
                                return;
                            }
                            // An external call has an external-line leg and an extension leg with
                            // the same CallID. If the extension leg is deleted first, it is stored
                            // in _finishedCallsDict, and the external-line leg then finds it and
                            // charges that extension. If the external-line leg goes first with its
                            // InternalParty set, that party is charged directly.
                            if ((e.ConfObject as ActiveConnection).DN is ExternalLine)
                            {
                                if (_finishedCallsDict.ContainsKey((e.ConfObject as ActiveConnection).CallID) || (e.ConfObject as ActiveConnection).InternalParty != null)
                                {
                                    // sec.Seconds is the seconds component of the elapsed time,
                                    // from 0 to 59: a connection lasting 2 min 15 s passes 15.
                                    TimeSpan sec = DateTime.Now - (e.ConfObject as ActiveConnection).LastChangeStatus;
                                    if (_finishedCallsDict.ContainsKey((e.ConfObject as ActiveConnection).CallID))
                                    {
                                        Extension fromDn = _finishedCallsDict[(e.ConfObject as ActiveConnection).CallID] as Extension;
                                        // Same group filter as in Root_Updated: a DN that is not
                                        // an Extension, an extension without groups, or a first
                                        // group in ExistGroups lets the charge through. The stored
                                        // leg is dropped either way.
                                        if (fromDn == null || fromDn.Groups.Length <= 0 || Utilities.ExistGroups.Contains(fromDn.Groups[0].Name))
                                        {
                                            SendRegMess(sec.Seconds, _finishedCallsDict[(e.ConfObject as ActiveConnection).CallID], (e.ConfObject as ActiveConnection).LastChangeStatus);
                                        }
                                        _finishedCallsDict.Remove((e.ConfObject as ActiveConnection).CallID);
                                    }
                                    else
                                    {
                                        Extension ext = (e.ConfObject as ActiveConnection).InternalParty as Extension;
                                        if (ext == null || ext.Groups.Length <= 0 || Utilities.ExistGroups.Contains(ext.Groups[0].Name))
                                        {
                                            SendRegMess(sec.Seconds, (e.ConfObject as ActiveConnection).InternalParty, (e.ConfObject as ActiveConnection).LastChangeStatus);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An extension leg whose internal party is an external line: its
                                // CallID is added if absent and removed if present.
                                if ((e.ConfObject as ActiveConnection).InternalParty is ExternalLine)
                                {
                                    if (_finishedCallsDict.ContainsKey((e.ConfObject as ActiveConnection).CallID))
                                    {
                                        _finishedCallsDict.Remove((e.ConfObject as ActiveConnection).CallID);
                                    }
                                    else
                                    {
                                        _finishedCallsDict.Add((e.ConfObject as ActiveConnection).CallID, (e.ConfObject as ActiveConnection).DN);
                                    }
                                }
                            }
                            // Past 800 entries, all stored legs are dropped at once, including
                            // those whose partner leg is still to come.
                            if (_finishedCallsDict.Count > 800)//waiting the re-initialization
                            {
                                _finishedCallsDict.Clear();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerNet.Log.Error("An exception occurred when receiving the delete mess OM: ");
                LoggerNet.Log.Error("Error message: " + ex.Message);
                LoggerNet.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Pipe input consists of '#'-terminated records. 'ext;yyyy-MM-dd HH:mm' sets a wake-up and
        /// 'remove:ext' cancels one, and each record is acknowledged on the pipe. Only _wakeUpCalls
        /// changes; the XML file is not written here. A record that fails to parse ends the
        /// handling of this read, and the records after it are lost.
        /// </summary>
        private void _pipeServer_MessageReceived(PipeServer.Client client, string message)
        {
            try
            {
                LoggerNet.Log.Info("Message received from pipe:" + message);

                while (_pipeSignaled)
                {
                    Thread.Sleep(100);
                }

                if (_incompletePipeMess != String.Empty)
                {
                    message = _incompletePipeMess + message;
                    _incompletePipeMess = String.Empty;
                }

                // Example: with the read 'A#B;' and no final '#', last is 1, so 'B;' is kept for
                // the next read and 'A#' is processed now. A read without any '#' gives last = -1
                // and is kept whole. An empty read is left as it is.
                int last = message.LastIndexOf('#');

                if (last != (message.Length - 1))
                {
                    _incompletePipeMess = message.Substring(last + 1, message.Length - last - 1);
                    message = message.Substring(0, last + 1);
                }
                
                String[] messageArr = message.Split('#');
                String[] splitArr;

                foreach (string splitMess in messageArr)
                {
                    if (splitMess != String.Empty)
                    {
                        splitArr = splitMess.Split(';');
                        if (splitArr.Length > 0)
                        {
                            // The key is looked up exactly as received, with only 'remove:'
                            // stripped and no trimming. The removal reaches the PMS through
                            // ClearWakeupCall, which sends only for Fidelio.
                            if (splitArr[0].Contains("remove:"))
                            {
                                splitArr[0] = splitArr[0].Replace("remove:", String.Empty);
                                if (_wakeUpCalls.ContainsKey(splitArr[0]))
                                {
                                    _wakeUpCalls.Remove(splitArr[0]);
                                    _pipeServer.SendMessage("ACK" + splitArr[0].Trim() + ";rem#");
                                    ClearWakeupCall(splitArr[0]);
                                }
                            }
                            else
                            {
                                // splitArr[1] must exist: a record without ';' throws
                                // IndexOutOfRangeException. Keys are trimmed on this path.
                                _wakeUpCalls[splitArr[0].Trim()] = DateTime.ParseExact(splitArr[1].Trim(), "yyyy-MM-dd HH:mm",
                                    DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                                _pipeServer.SendMessage("ACK" + splitArr[0].Trim() + ";" + splitArr[1] + "#");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when reading from pipe:");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Runs from the main loop about every 5 s. It first sends due call charges (Fidelio only),
        /// then reports wake-up calls whose answer deadline passed, then places every due wake-up
        /// call. Finally it deletes all due entries from _wakeUpCalls and the XML file in one
        /// DelWakeupCall.
        /// </summary>
        private void CheckWakeUpCalls()
        {
            try
            {
                if (_currProtocol == SuppProtocols.Fidelio)
                {
                    // Draining stops at the first entry that is not yet due; entries behind it
                    // wait for a later pass even if they are due.
                    while (_scheduledCostCalls.Count > 0)
                    {
                        SheduledCostCall sheduledCostCall = _scheduledCostCalls.Peek();
                        if (sheduledCostCall.CheckDbTime > DateTime.Now)
                        {
                            break;
                        }

                        _scheduledCostCalls.Dequeue();
                        FiasSendExtLineCost(sheduledCostCall);
                    }
                }

                List<string> keys = null;
                foreach (KeyValuePair<string, DateTime> pair in _finishedWakeUpCalls)
                {
                    // An entry still here after its deadline means no Connected event removed it,
                    // so the call counts as unanswered. The same key must be present in
                    // _unansweredWakeUpCalls, since both are added together.
                    if (pair.Value <= DateTime.Now)
                    {
                        _pipeServer.SendMessage("err_wk;" + pair.Key + "#");
                        LoggerNet.Log.Error("An error occurred while making the wakeup call for extension: " + pair.Key);
                        // Keys are collected and removed after the loop, because a Dictionary
                        // cannot change during its own foreach. The list is emptied and reused for
                        // the due calls below.
                        if (keys == null)
                        {
                            keys = new List<string>();
                        }
                        keys.Add(pair.Key);
                        if (SendWakeUpAnsDelegate != null)
                        {
                            SendWakeUpAnsDelegate(pair.Key, _unansweredWakeUpCalls[pair.Key], true);
                        }
                    }
                }

                if (keys != null && keys.Count > 0)
                {
                    foreach (string k in keys)
                    {
                        _finishedWakeUpCalls.Remove(k);
                        _unansweredWakeUpCalls.Remove(k);
                    }
                    keys.Clear();
                }

                bool isAway = false;
                foreach (KeyValuePair<string, DateTime> pair in _wakeUpCalls)
                {
                    if (pair.Value <= DateTime.Now)
                    {
                        Extension dn = FindExtension(pair.Key);
                        try
                        {
                            if (dn != null)
                            {
                                //check status
                                if (isAway = (dn.UserStatus == UserStatusType.LoggedOn))
                                {
                                    SetDNStatus(dn, "0");
                                    Thread.Sleep(2000);
                                }
                            }

                            // Each due entry is queued for deletion whether or not the call
                            // succeeds, so a wake-up time triggers at most one call.
                            if (keys == null)
                            {
                                keys = new List<string>();
                            }
                            keys.Add(pair.Key);

                            //check if in the meantime the system recovered from a wakeUpDR missing
                            if (!_wakeupDrExists && wakeUpDr != String.Empty)
                            {
                                LoggerNet.Log.Info("Wake-up call not empty. Search in the dr array");
                                Tenant t = PhoneSystem.Root.GetTenants()[Utilities.CurrentTenant];
                                IVR[] iVRs = t.GetIVRs();
                                foreach (IVR ivr in iVRs)
                                {
                                    if (ivr.Number.Equals(wakeUpDr))
                                    {
                                        _wakeupDrExists = true;
                                        LoggerNet.Log.Info("Wake-up call found");
                                        break;
                                    }
                                }
                                if (!_wakeupDrExists)
                                {
                                    LoggerNet.Log.Info("Wake-up call not found. The dr number is incorrect");
                                }
                            }

                            if (_wakeupDrExists)
                            {
                                LoggerNet.Log.Info("Make Call to extension:" + pair.Key);
                                // MakeCall gets the extension as source and the DR number as
                                // destination. Tracking entries are made only for extensions in
                                // the cache.
                                MakeCall(pair.Key, wakeUpDr);
                                if (dn != null)
                                {
                                    _unansweredWakeUpCalls[pair.Key] = pair.Value;
                                    // Example: NoAnswerTimeout 20 gives a deadline 50 s after the
                                    // call. With checks about 5 s apart, the failure is reported
                                    // roughly 50 to 55 s after the call.
                                    _finishedWakeUpCalls[pair.Key] = DateTime.Now.AddSeconds(dn.NoAnswerTimeout + 30);
                                }
                            }
                            else
                            {
                                LoggerNet.Log.Info("Wake-ul call failed because the wake-up dr is not configured!");
                                _pipeServer.SendMessage("err_wkdr;" + pair.Key + "#");
                            }
                        }
                        catch (Exception e)
                        {
                            LoggerNet.Log.Error("Couldn't make the wake up call for extension: " + pair.Key);
                            LoggerNet.Log.Exception(e);
                            _pipeServer.SendMessage("err_wk;" + pair.Key + "#");
                            if (keys == null)
                            {
                                keys = new List<string>();
                            }
                            if (!keys.Contains(pair.Key))
                            {
                                keys.Add(pair.Key);
                            }
                        }
                        // The away state is restored 5 s after the call, even when the call
                        // attempt threw. The isAway value comes from the current entry whenever dn
                        // is not null.
                        if (dn != null)
                        {
                            if (isAway)
                            {
                                Thread.Sleep(5000);
                                SetDNStatus(dn, "1");
                            }
                        }
                    }
                }

                if (keys != null && keys.Count > 0)
                {
                    DelWakeupCall(keys.ToArray());
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error on waking up function");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// On any failure the PBX connection is rebuilt and the call is tried once more. A second
        /// failure is thrown to CheckWakeUpCalls, which reports err_wk for that extension.
        /// </summary>
        private void MakeCall(string src, string dst)
        {
            try
            {
                _pbxConn.MakeCall(src, dst);
            }
            catch
            {
                LoggerNet.Log.Info("An error appeared while making an wakeup call. Try reconnecting and making the call again");
                _pbxConn = Utilities.CreatePbxConn();
                LoggerNet.Log.Info("Making wake-up call after reconnect");
                _pbxConn.MakeCall(src, dst);
            }
        }

        /// <summary>
        /// Applies one server-protocol message; objects of any other type are ignored. Unknown
        /// extensions become no-ops because each action returns on a null extension. Errors are
        /// logged with the function type.
        /// </summary>
        private void InterpretMyPmsMess(Object obj)
        {
            if (!(obj is MPmsObj))
            {
                return;
            }

            MPmsObj msgObj = obj as MPmsObj;

            try
            {
                switch (msgObj.FuctionType)
                {
                    case FctType.CheckIn:
                        {
                            // The name ' ' + number splits at its first space: ' 101' gives
                            // FirstName '' and LastName '101'.
                            CheckIn(FindExtension(msgObj.ExtNo), " " + msgObj.ExtNo);
                            break;
                        }
                    case FctType.CheckOut:
                        {
                            CheckOutRoom(FindExtension(msgObj.ExtNo));
                            break;
                        }
                    case FctType.CallRestr:
                        {
                            RestrictPhone(FindExtension(msgObj.ExtNo), msgObj.Variables[MPmsObj.RestrStatVar]);
                            break;
                        }
                    case FctType.Name:
                        {
                            // Missing name parts are passed as empty strings. SetName then blanks
                            // the first name and keeps the old last name.
                            SetName(FindExtension(msgObj.ExtNo), msgObj.Variables.ContainsKey(MPmsObj.FNameVar) ? msgObj.Variables[MPmsObj.FNameVar] : string.Empty,
                                msgObj.Variables.ContainsKey(MPmsObj.LNameVar) ? msgObj.Variables[MPmsObj.LNameVar] : string.Empty);
                            break;
                        }
                    case FctType.Name4:
                        {//hotel message comes only for the checked in room
                            // Room move: the source room is checked out and the target checked in
                            // with the message's name. A move without the target variable does
                            // nothing, and a move to the same room is only logged.
                            if (msgObj.Variables.ContainsKey(MPmsObj.TOExtVar))
                            {
                                if (msgObj.ExtNo.Equals(msgObj.Variables[MPmsObj.TOExtVar]))
                                {
                                    LoggerNet.Log.Trace("Ignore transfer messages to the same room");
                                }
                                else
                                {
                                    CheckOutRoom(FindExtension(msgObj.ExtNo));
                                    // Example: first 'First' and last 'Last' give 'First Last'. A
                                    // last name alone gives '  Last', which CheckIn turns into
                                    // FirstName '' and LastName 'Last'.
                                    string name = " ";
                                    if (msgObj.Variables.ContainsKey(MPmsObj.FNameVar))
                                    {
                                        name = msgObj.Variables[MPmsObj.FNameVar];
                                    }
                                    if (msgObj.Variables.ContainsKey(MPmsObj.LNameVar))
                                    {
                                        name += " " + msgObj.Variables[MPmsObj.LNameVar];
                                    }
                                    CheckIn(FindExtension(msgObj.Variables[MPmsObj.TOExtVar]), name);
                                    LoggerNet.Log.Trace("Room move from: " + msgObj.ExtNo + " to " + msgObj.Variables[MPmsObj.TOExtVar]);
                                }
                            }
                            break;
                        }
                    case FctType.WakeUp:
                        {
                            if (msgObj.Variables.ContainsKey(MPmsObj.TimeVar))
                            {
                                bool refreshWebFile = false;
                                DateTime dt = DateTime.Now;
                                LoggerNet.Log.Debug("Wakeup extension " + msgObj.ExtNo + " at " + msgObj.Variables[MPmsObj.TimeVar]);
                                // An empty time cancels: here only memory and the pipe change. The
                                // XML node goes away through the SaveWakeUpTime call below, with
                                // update false.
                                if (msgObj.Variables[MPmsObj.TimeVar].Equals(String.Empty))
                                {// cancel a wake up call
                                    if (_wakeUpCalls.ContainsKey(msgObj.ExtNo))
                                    {
                                        _wakeUpCalls.Remove(msgObj.ExtNo);
                                        _pipeServer.SendMessage("ACK" + msgObj.ExtNo + ";rem#");
                                        LoggerNet.Log.Trace("Delete wake-up time for extension: " + msgObj.ExtNo);
                                    }
                                }
                                else
                                {
                                    refreshWebFile = true;
                                    bool nextDay = false;
                                    LoggerNet.Log.Trace("Set wake-up time for extension: " + msgObj.ExtNo);
                                    // Hour 24 means midnight of the next day: '2415' becomes
                                    // '0015' and then one day is added.
                                    if (msgObj.Variables[MPmsObj.TimeVar].StartsWith("24"))
                                    {
                                        nextDay = true;
                                        msgObj.Variables[MPmsObj.TimeVar] = "00" + msgObj.Variables[MPmsObj.TimeVar].Substring(2);
                                    }
                                    // ParseExact with a time only uses today's date, so a time
                                    // already past today is due at once and triggers on the next
                                    // check.
                                    dt = DateTime.ParseExact(msgObj.Variables[MPmsObj.TimeVar], "HHmm",
                                        DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
                                    if (nextDay)
                                    {
                                        dt = dt.AddDays(1);
                                    }

                                    _pipeServer.SendMessage("ACK" + msgObj.ExtNo.Trim() + ";" + dt.ToString("yyyy-MM-dd HH:mm",
                                        DateTimeFormatInfo.InvariantInfo) + "#");
                                    _wakeUpCalls[msgObj.ExtNo] = dt;
                                }

                                // The file is always written: update true stores the new time, and
                                // update false removes the node, the time then being unused.
                                SaveWakeUpTime(msgObj.ExtNo, refreshWebFile ? dt : DateTime.Now, refreshWebFile);
                            }
                            break;
                        }
                    case FctType.MessWaiting:
                        {
                            if (msgObj.Variables.ContainsKey(MPmsObj.MessWaitStat))
                            {//stat 1 or true turn on the light (new message) and false turn of the light
                                // Only the value '0' has an effect, and it clears the new-message
                                // count. Any other value leaves the mailbox unchanged.
                                MessWaitingStat(msgObj.Variables[MPmsObj.MessWaitStat].Equals("0"), FindExtension(msgObj.ExtNo));
                            }
                            break;
                        }
                    case FctType.DND:
                        {
                            // A missing state means '0', which SetDNStatus turns into logged off
                            // with the available profile.
                            SetDNStatus(FindExtension(msgObj.ExtNo), msgObj.Variables.ContainsKey(MPmsObj.DNDstate) ? msgObj.Variables[MPmsObj.DNDstate] : "0");
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred when processing the function: " + msgObj.FuctionType);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Frame: STX, 'MW ', 1 if New &gt; 0 else 0, a space, the number left-padded to 5, ETX.
        /// For example, extension 101 with 2 new messages gives 'MW 1   101' between the control
        /// characters.
        /// </summary>
        private void SendMPmsNewMessNotif(Object obj)
        {
            try
            {
                Extension ext = obj as Extension;
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("MW ");//waiting new or no new messages
                //1 light on , 0 lights off
                if (ext.VoiceMailBox.New > 0)
                {
                    mess.Append(1);
                }
                else
                {
                    mess.Append(0);
                }
                mess.Append(" ");
                mess.AppendFormat("{0}", ext.Number.PadLeft(5, ' '));
                mess.Append((char)Utilities.EtxValue);//etx - end of message
                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);

                _tcpConn.SendData(toSendMess);

                if (_voiceMailConn != null)
                {
                    _voiceMailConn.SendData(mess.ToString());
                }
                LoggerNet.Log.Trace("Send New new message notification for extension: " + ext.Number);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when sending the new message notification");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Server-protocol minibar posting: STX, 'MNB ', the raw dial code right-padded to 30, the
        /// room left-padded to 5, ETX. The message goes out first, and then one minibar log line is
        /// written per article.
        /// </summary>
        private void SendMiniBarCode(string dialCode, string dnNo)
        {
            try
            {
                Extension dnCfg = FindExtension(dnNo);
                if (dnCfg == null)
                {
                    LoggerNet.Log.Error("The maid code extension doesn't exists in the system");
                    return;
                }

                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("MNB");
                mess.AppendFormat(" ");
                mess.AppendFormat("{0}", dialCode.PadRight(30, ' '));
                mess.AppendFormat("{0}", dnNo.PadLeft(5, ' '));
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                // The parts alternate article and count. Direction 0: '*12*3' gives ['12','3'],
                // and i=0 yields article '12', count '3'. Direction 1: '3*12' gives i=1, article
                // '12', count '3'. In direction 0 an odd part count makes i + 1 run past the end
                // and throw, after the message was already sent.
                string[] splitedphrase = dialCode.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = _miniBarDirection; i < splitedphrase.Length; i += 2)
                {
                    // _miniBarCodes must hold every article code. A missing code throws, and the
                    // remaining log lines are skipped.
                    string num = _miniBarDirection == 0 ? splitedphrase[i + 1] : splitedphrase[i - 1];//if send minibar at the end of transaction
                                                                                                      //then i will send the sum of items bought
                    WriteMiniBarLog(string.Format("{0}|Send {1} item(s) request for minibar code {2}[{3}] from extension {4}",
                        DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss"), num, splitedphrase[i], _miniBarCodes[splitedphrase[i]], dnNo));
                }

                LoggerNet.Log.Trace("Send minibar code from extension: " + dnNo);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An exception occurred while sending the maid code");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Example: code '3' from room 101 gives 'STS3   101', with the code padded right to 2 and
        /// the room left to 5. Longer codes are sent whole, since padding never truncates.
        /// </summary>
        private void SendMaidCode(string dialCode, string dnNo)
        {
            try
            {
                Extension dnCfg = FindExtension(dnNo);
                if (dnCfg == null)
                {
                    LoggerNet.Log.Error("The maid code extension doesn't exists in the system");
                    return;
                }

                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("STS");
                mess.AppendFormat("{0}", dialCode.PadRight(2, ' '));
                mess.AppendFormat("{0}", dnNo.PadLeft(5, ' '));
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Trace("Send maid code from extension: " + dnNo);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An exception occurred while sending the maid code");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Sends 'MR 0001' plus the number left-padded to 5, for extensions only. The seconds and
        /// the answer time are not part of the frame.
        /// </summary>
        private void SendMyPMSRegMessage(int seconds, DN dnNo, DateTime answTime)
        {
            try
            {
                if (!(dnNo is Extension))
                {
                    return;
                }

                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("MR ");//message type
                mess.AppendFormat("0001");//registration type
                mess.AppendFormat("{0}", dnNo.Number.PadLeft(5, ' '));
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Trace("Send New external call for extension: " + dnNo.Number);

            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when sending Message registration message");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// update=true adds the room's node or replaces its time. update=false removes the node if
        /// it exists. If the file does not exist nothing is written, and the finally block still
        /// releases the mutex if it was taken.
        /// </summary>
        private void SaveWakeUpTime(string number, DateTime time, bool update)
        {
            bool locked = false;
            try
            {
                // The named mutex is shared with the web server, which also edits the wake-up
                // file. After 2 s the file is used anyway, and the mutex is then not released.
                locked = _fileLockMutex.WaitOne(2000, false);
                XmlDocument xDoc = new XmlDocument();
                if (File.Exists(_wakeUpCallsXmlPath))
                {
                    xDoc.Load(_wakeUpCallsXmlPath);
                }
                else
                {
                    LoggerNet.Log.Info("The following file cannot be found:" + _wakeUpCallsXmlPath);
                    return;
                }

                XmlNode nodeWakeUpCalls = xDoc.SelectSingleNode("WakeUpCalls");
                // The node is found by its value attribute, which Initialize reads back as the
                // first attribute.
                XmlNode sel = nodeWakeUpCalls.SelectSingleNode(string.Format("Extension[@value='{0}']", number));

                if (update && sel == null && nodeWakeUpCalls != null)
                {
                    XmlElement newElement = xDoc.CreateElement("Extension");
                    newElement.SetAttribute("value", number);
                    newElement.AppendChild(xDoc.CreateTextNode(time.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo)));
                    nodeWakeUpCalls.AppendChild(newElement);
                }
                else
                {
                    // Reached with update true when the node already exists; only its time text is
                    // replaced.
                    if (update)
                    {
                        sel.InnerText = time.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo);
                    }
                    else
                    {
                        if (!update && sel != null && nodeWakeUpCalls != null)
                        {
                            nodeWakeUpCalls.RemoveChild(sel);
                        }
                    }
                }
                // The whole document is rewritten on every change.
                xDoc.Save(_wakeUpCallsXmlPath);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when saving the wakeup time");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
            finally
            {
                if (locked)
                {
                    _fileLockMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Every message other than ACK and NACK is acknowledged first, echoing its transaction and
        /// sequence numbers, and is then dispatched. An ACK drops the pending outgoing entry. Types
        /// without a case are acknowledged and otherwise ignored.
        /// </summary>
        private void InterpretUHLLMess(Object obj)
        {
            UHLLObj tmpObj = obj as UHLLObj;
            if (tmpObj.messType != SupportedMess.ACKMess &&
                tmpObj.messType != SupportedMess.NACKMess)
            {
                UHLLObj ackObj = new UHLLObj();
                ackObj.dmm = "333";
                ackObj.messType = SupportedMess.ACKMess;
                ackObj.transaction = tmpObj.transaction;
                ackObj.seqNo = tmpObj.seqNo;
                _tcpConn.SendData(Utilities.FlattenUhlData(ackObj));
            }

            switch (tmpObj.messType)
            {
                case SupportedMess.CheckInRoom: UhllCheckinRoom(tmpObj); break;
                case SupportedMess.CheckOutRoom: UhllCheckOutRoom(tmpObj); break;
                case SupportedMess.RoomMove: UhllMoveRoom(tmpObj); break;
                case SupportedMess.DND: SetUhllDndStat(tmpObj); break;
                case SupportedMess.RqMessCount: UhllRequestMessCount(tmpObj); break;
                case SupportedMess.RestrictPhone: UhllRestrictPhone(tmpObj); break;
                case SupportedMess.ACKMess:
                    {
                        if (_ackUhlDict.ContainsKey(tmpObj.transaction))
                        {
                            _ackUhlDict.Remove(tmpObj.transaction);
                        }
                    }
                    break;
                case SupportedMess.NACKMess:
                    {
                        // For a type 46 that matches a pending transaction, the pending message
                        // is sent out again.
                        if (_ackUhlDict.ContainsKey(tmpObj.transaction))
                        {
                            _tcpConn.SendData(Utilities.FlattenUhlData(_ackUhlDict[tmpObj.transaction]));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the station number and full name from the data items and checks the guest in.
        /// Errors are logged here and not passed on.
        /// </summary>
        private void UhllCheckinRoom(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                CheckIn(FindExtension(dfid.ExtNumber), dfid.FulName);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll Check in Room error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Checks out the station named in the data items. An unknown station does nothing, but the
        /// trace line is still written.
        /// </summary>
        private void UhllCheckOutRoom(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                CheckOutRoom(FindExtension(dfid.ExtNumber));
                LoggerNet.Log.Trace("Check out for extension: " + dfid.ExtNumber);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll Check out Room error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Room move: the old station is checked out and the new one checked in under the message's
        /// full name, not the names the old room held.
        /// </summary>
        private void UhllMoveRoom(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                CheckOutRoom(FindExtension(dfid.ExtNumber));
                CheckIn(FindExtension(dfid.NewExtNumber), dfid.FulName);
                LoggerNet.Log.Trace("Check out from:" + dfid.ExtNumber);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll move Room error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// The general-status item is passed on as the state: '0' means logged off with the
        /// available profile, anything else logged on with the away profile.
        /// </summary>
        private void SetUhllDndStat(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                SetDNStatus(FindExtension(dfid.ExtNumber), dfid.GenStat);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll DnD status error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        private void UhllGuestMessStat(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                Extension ext = FindExtension(dfid.ExtNumber);
                LoggerNet.Log.Trace("Set quest message status for extension:" + dfid.ExtNumber);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll guest message status error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// General status '0' restricts the phone to internal calls; any other value lifts the
        /// restriction.
        /// </summary>
        private void UhllRestrictPhone(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                RestrictPhone(FindExtension(dfid.ExtNumber), dfid.GenStat);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll restrict phone error: ");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Answers in place: the request object gets its sequence number raised by one and an
        /// unread-count item appended, and goes back on the connection. It is not stored for
        /// acknowledgement. Unknown stations get no answer.
        /// </summary>
        private void UhllRequestMessCount(UHLLObj uhllObj)
        {
            try
            {
                DFIDData dfid = GetDFIDData(uhllObj);
                Extension ext = FindExtension(dfid.ExtNumber);
                if (ext == null)
                {
                    return;
                }

                uhllObj.seqNo++;
                UhllMess mess = new UhllMess();
                mess.dfID = DFID.UnrMessCount;

                mess.data = ext.VoiceMailBox.New.ToString();

                mess.length = mess.data.Length;
                uhllObj.messageList.Add(mess);
                _tcpConn.SendData(Utilities.FlattenUhlData(uhllObj));

                LoggerNet.Log.Trace("Send message count for extension:" + dfid.ExtNumber);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll guest message status error: ");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Builds a notification with three items, each carrying its length: general status '0',
        /// the unread count and the station number. For example, 101 with 4 new messages gives
        /// lengths 1, 1 and 3.
        /// </summary>
        private void SendUHLLNewMessNotif(Object obj)
        {
            try
            {
                Extension ext = obj as Extension;
                UHLLObj uhllObj = new UHLLObj();
                uhllObj.messType = SupportedMess.NewMessNotif;
                uhllObj.dmm = "333";
                uhllObj.transaction = 0;
                uhllObj.seqNo = 0;

                UhllMess mess = new UhllMess();
                mess.dfID = DFID.genStat;
                mess.length = 1;
                mess.data = "0";

                uhllObj.messageList.Add(mess);

                mess = new UhllMess();
                mess.dfID = DFID.UnrMessCount;
                mess.data = ext.VoiceMailBox.New.ToString();
                mess.length = mess.data.Length;
                uhllObj.messageList.Add(mess);

                mess = new UhllMess();
                mess.dfID = DFID.StationNO;
                mess.data = ext.Number;
                mess.length = ext.Number.Length;
                uhllObj.messageList.Add(mess);

                // Outgoing notifications stay in _ackUhlDict under their transaction number until
                // a type 45 with that number arrives; a newer one replaces the one still pending.
                _ackUhlDict[uhllObj.transaction] = uhllObj;
                _tcpConn.SendData(Utilities.FlattenUhlData(uhllObj));
                LoggerNet.Log.Trace("Send new message notification for extension:" + ext.Number);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Uhll new message notification failed:");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Collects the known data items into one record. A repeated item keeps its last value, and
        /// unknown items are skipped.
        /// </summary>
        DFIDData GetDFIDData(UHLLObj uhllObj)
        {
            DFIDData dfid = new DFIDData(1);

            foreach (UhllMess message in uhllObj.messageList)
            {
                switch (message.dfID)
                {
                    case DFID.FullName: dfid.FulName = message.data; break;
                    case DFID.StationNO: dfid.ExtNumber = message.data; break;
                    case DFID.NewStationNo: dfid.NewExtNumber = message.data; break;
                    case DFID.genStat: dfid.GenStat = message.data; break;
                    default: break;
                }
            }

            return dfid;
        }

        #region PMS Message dependent functions
        /// <summary>
        /// Returns null for numbers not in the cache. The room actions below rely on this, because
        /// each of them returns on a null extension.
        /// </summary>
        private Extension FindExtension(string number)
        {
            lock (_extDict)
            {
                if (_extDict.ContainsKey(number))
                {
                    return _extDict[number];
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes both caches with the saved Extension object. Removing first makes the new
        /// object the stored key too. Errors are logged, not thrown.
        /// </summary>
        private void UpdateExt(Extension ext)
        {
            try
            {
                lock (_extDict)
                {
                    if (_extDict.ContainsKey(ext.Number))
                    {
                        _extDict.Remove(ext.Number);
                    }
                    _extDict[ext.Number] = ext;
                }

                lock (_voiceMailDict)
                {
                    if (_voiceMailDict.ContainsKey(ext))
                    {
                        _voiceMailDict.Remove(ext);
                    }
                    _voiceMailDict[ext] = ext.VoiceMailBox;
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error(String.Format("An error occurred while updating internal dictionaries for extension: {0}", ext.Number));
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// The record ID is the text before the first '|'. The fields are the '|'-separated parts
        /// with empty ones dropped, the ID included. A message without '|' throws in GetRecordID
        /// and is logged here. Unlisted IDs are ignored.
        /// </summary>
        private void InterPretFidelioMess(Object obj)
        {
            try
            {
                string mess = obj.ToString();
                LoggerNet.Log.Debug("Message received from fidelio: " + mess);
                string[] fieldsArr = mess.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                switch (GetRecordID(mess))
                {
                    case "GI":
                        {
                            FiasCheckIn(fieldsArr);
                            break;
                        }
                    case "GO":
                        {
                            FiasCheckOut(fieldsArr);
                            break;
                        }
                    case "GC":
                        {
                            FiasGuestChange(fieldsArr);
                            break;
                        }
                    case "WR":
                        {
                            FiasWakeUpReq(fieldsArr);
                            break;
                        }
                    case "WC":
                        {
                            FiasClearWakeup(fieldsArr);
                            break;
                        }
                    case "RE":
                        {
                            FiasRoomEquipmentStat(fieldsArr);
                            break;
                        }
                    case "XC":
                        {
                            FiasRemoteCheckOut(fieldsArr);
                            break;
                        }
                    case "LS":
                        {
                            FiasLinkStart();
                            break;
                        }
                    case "LE":
                        {
                            FiasLinkEnd();
                            break;
                        }
                    case "LA":
                        {
                            FiasLinkAlive();
                            break;
                        }
                    case "PA":
                        {
                            FiasPostingAccepted(fieldsArr);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when interpreting the fidelio message: " + obj.ToString());
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Fields are matched by prefix. The name is built from title and first name, a space and
        /// the last name, and then trimmed. Example: first 'A' and last 'B' give 'A B', so CheckIn
        /// sets FirstName 'A' and LastName 'B'; a last name alone gives 'B', which CheckIn puts in
        /// FirstName.
        /// </summary>
        private void FiasCheckIn(string[] fieldsArr)
        {
            string guestName = string.Empty;
            string firstName = string.Empty;
            string guestTitle = string.Empty;
            string roomNo = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.StartsWith(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                }
                else if (str.StartsWith(FiasFields.GuestName))
                {
                    guestName = str.Substring(FiasFields.GuestName.Length);
                }
                else if (str.StartsWith(FiasFields.FirstName))
                {
                    firstName = str.Substring(FiasFields.FirstName.Length);
                }
                else if (str.StartsWith(FiasFields.GuestTitle))
                {
                    guestTitle = str.Substring(FiasFields.GuestTitle.Length);
                }
            }

            guestName = String.Format("{0}{1} {2}" , guestTitle , firstName , guestName ).Trim();

            CheckIn(FindExtension(roomNo), guestName);
        }

        /// <summary>
        /// Checks the room out unless the ShareFlag field is Y. Without a ShareFlag field the
        /// default N lets the check-out happen.
        /// </summary>
        private void FiasCheckOut(string[] fieldsArr)
        {
            string answerStat = "N";
            string roomNo = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.StartsWith(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                    continue;
                }
                else if (str.StartsWith(FiasFields.ShareFlag))
                {
                    answerStat = str.Replace(FiasFields.ShareFlag, string.Empty);
                }
            }

            if (answerStat != "Y")
            {
                CheckOutRoom(FindExtension(roomNo));
            }
        }

        /// <summary>
        /// Checks out only when AnswStat is exactly OK. Fields are matched with Contains rather
        /// than StartsWith, so the branch order decides which branch a field takes when its text
        /// holds two prefixes.
        /// </summary>
        private void FiasRemoteCheckOut(string[] fieldsArr)
        {
            string roomNo = string.Empty;
            string answerStat = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.Contains(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                }
                else if (str.Contains(FiasFields.AnswStat))
                {
                    answerStat = str.Replace(FiasFields.AnswStat, string.Empty);
                }
            }

            if (answerStat == "OK")
            {
                LoggerNet.Log.Info("Received remote check out message");
                CheckOutRoom(FindExtension(roomNo));
            }
        }

        /// <summary>
        /// With an old room, the guest moves: the old room's current names go to the new room, and
        /// the old room is checked out. Without one, the room is checked out and checked in again
        /// under the new name, which also clears its wake-up call and voice mail. An unknown old
        /// room or new room ends the method without changes.
        /// </summary>
        private void FiasGuestChange(string[] fieldsArr)
        {
            string guestName = string.Empty, roomNo = string.Empty, oldRoomNo = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.StartsWith(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                    continue;
                }
                else if (str.StartsWith(FiasFields.OldRoomNo))
                {
                    oldRoomNo = str.Replace(FiasFields.OldRoomNo, string.Empty);
                    continue;
                }
                else if (str.StartsWith(FiasFields.GuestName))
                {
                    guestName += str.Substring(FiasFields.GuestName.Length);
                    continue;
                }
                else if (str.StartsWith(FiasFields.FirstName))
                {//the guest might have a second name specified
                    // The last name is appended and the other fields are prepended, so a first
                    // name or title ends up in front of the last name in any field order.
                    guestName = str.Substring(FiasFields.FirstName.Length) + " " + guestName;
                }
                else if (str.StartsWith(FiasFields.GuestTitle))
                {//the guest might have a second name specified
                    guestName = str.Substring(FiasFields.GuestTitle.Length) + " " + guestName;
                }
            }

            Extension dnCfgNew = FindExtension(roomNo);
            if (dnCfgNew == null)
            {
                LoggerNet.Log.Info("The provided extension for guest change is invalid " + roomNo);
                return;
            }

            if (oldRoomNo != String.Empty)
            {//if old room number is specified
                Extension dnCfgOld = FindExtension(oldRoomNo);
                if (dnCfgOld == null)
                {
                    LoggerNet.Log.Info("The provided old extension for guest change is invalid " + oldRoomNo);
                    return;
                }
                string fNameOld = dnCfgOld.FirstName;
                string lNameOld = dnCfgOld.LastName;
                CheckOutRoom(dnCfgOld);
                CheckIn(dnCfgNew, fNameOld + " " + lNameOld);
                return;
            }

            CheckOutRoom(dnCfgNew);
            CheckIn(dnCfgNew, guestName);
        }

        /// <summary>
        /// The date must be yyMMdd and the time HHmmss. A missing or malformed value throws after
        /// the room check, and InterPretFidelioMess logs it. Seconds are kept on this path.
        /// </summary>
        private void FiasWakeUpReq(string[] fieldsArr)
        {
            string roomNo = string.Empty, day = string.Empty, hour = string.Empty;
            foreach (string str in fieldsArr)
            {
                if (str.Contains(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                }
                else if (str.Contains(FiasFields.FiasDate))
                {
                    day = str.Replace(FiasFields.FiasDate, string.Empty);
                }
                else if (str.Contains(FiasFields.FiasTime))
                {
                    hour = str.Replace(FiasFields.FiasTime, string.Empty);
                }
            }

            Extension dn = FindExtension(roomNo);
            if (dn == null)
            {
                LoggerNet.Log.Info("The provided extension for wake-up time is invalid " + roomNo);
                return;
            }

            LoggerNet.Log.Info("Set wake-up for extension " + roomNo);

            DateTime dayDate = DateTime.ParseExact(day, "yyMMdd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
            DateTime hourTime = DateTime.ParseExact(hour, "HHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);

            DateTime wakeUpTime = new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, hourTime.Hour, hourTime.Minute, hourTime.Second);

            _pipeServer.SendMessage("ACK" + roomNo + ";" + wakeUpTime.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo) + "#");

            _wakeUpCalls[roomNo] = wakeUpTime;
            SaveWakeUpTime(roomNo, wakeUpTime, true);
        }

        /// <summary>
        /// Uses the first field that holds the room prefix. A room without a pending call is
        /// ignored; otherwise memory, pipe and XML file are all updated.
        /// </summary>
        private void FiasClearWakeup(string[] fieldsArr)
        {
            string extNo = string.Empty;

            foreach (string k in fieldsArr)
            {
                if (k.Contains(FiasFields.RoomNO))
                {
                    extNo = k.Replace(FiasFields.RoomNO, string.Empty);
                    break;
                }
            }

            if (_wakeUpCalls.ContainsKey(extNo))
            {
                _wakeUpCalls.Remove(extNo);
                _pipeServer.SendMessage("ACK" + extNo + ";rem#");
                SaveWakeUpTime(extNo, DateTime.Now, false);
                LoggerNet.Log.Trace("Delete wake-up time for extension: " + extNo);
            }
        }

        /// <summary>
        /// Sends a WC with the room and empty date and time fields. ClearWakeupCall calls it when a
        /// wake-up is removed over the pipe.
        /// </summary>
        private void FiasSendClear(string extNo)
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("WC");
                mess.Append("|");
                mess.Append(FiasFields.RoomNO);
                mess.Append(extNo);
                mess.Append("|");
                mess.Append(FiasFields.FiasDate);
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);

                LoggerNet.Log.Info("Send clear wake-up call(fidelio) for extension: " + extNo);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the clear wake-up call fias message");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// WA carries the scheduled wake-up date and time, not the time of the call, and an answer
        /// status chosen by failed.
        /// </summary>
        private void FiasSendWakeUpAnsw(string extNo, DateTime date, bool failed)
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("WA");
                mess.Append("|");
                mess.Append(FiasFields.RoomNO);
                mess.Append(extNo);
                mess.Append("|");
                mess.Append(FiasFields.FiasDate);
                mess.Append(date.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append(date.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.AnswStat);
                mess.Append(failed ? FiasFields.AnswStatNoResp : FiasFields.AnswStatOk);
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);

                LoggerNet.Log.Info("Send answer wake-up call for extension: " + extNo);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the wake-up answer for extension: " + extNo);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Answer to LS: a link description (LD) with the current date and time, then one link
        /// record (LR) per record type listing its fields, and finally LA. There is a 2 s wait
        /// after LD, and SendFiasRecords waits 200 ms after each LR.
        /// </summary>
        private void FiasLinkStart()
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("LD");
                mess.Append("|");
                mess.Append(FiasFields.FiasDate);
                mess.Append(DateTime.Now.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append(DateTime.Now.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.Vers);
                mess.Append("1.01");
                mess.Append("|");
                mess.Append(FiasFields.Interface);
                mess.Append("PB");
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Info(string.Format("Link description message sent"));
                Thread.Sleep(2000);

                string[] fields = new string[] { FiasFields.RoomNO, FiasFields.GuestNumber, FiasFields.ShareFlag, FiasFields.GuestName,
                    FiasFields.FirstName, FiasFields.GuestTitle, FiasFields.SwapFlag };
                SendFiasRecords("GI", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.GuestNumber, FiasFields.ShareFlag, FiasFields.SwapFlag };
                SendFiasRecords("GO", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.OldRoomNo, FiasFields.GuestNumber, FiasFields.ShareFlag, FiasFields.GuestName, FiasFields.FirstName, FiasFields.GuestTitle };
                SendFiasRecords("GC", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.FiasDate, FiasFields.FiasTime };
                SendFiasRecords("WR", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.FiasDate, FiasFields.FiasTime };
                SendFiasRecords("WC", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.FiasDate, FiasFields.FiasTime, FiasFields.AnswStat };
                SendFiasRecords("WA", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.DND, FiasFields.RoomRest, FiasFields.RoomStatus, FiasFields.VMStatus, FiasFields.MLStatus };
                SendFiasRecords("RE", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.TotalAmount, FiasFields.FiasDate, FiasFields.FiasTime,
                    FiasFields.SequenceNo, FiasFields.DialedDigits, FiasFields.PostType, FiasFields.MinibarArticle, FiasFields.NoOfArticles,
                    FiasFields.Duration, FiasFields.WorkstationID, FiasFields.SalesOutlet };
                SendFiasRecords("PS", fields);

                fields = new string[] { FiasFields.RoomNO, FiasFields.FiasDate, FiasFields.FiasTime, FiasFields.AnswStat,
                    FiasFields.SequenceNo, FiasFields.WorkstationID, FiasFields.SalesOutlet };
                SendFiasRecords("PA", fields);

                //send not guaranteed messages now - LA
                mess = new StringBuilder();
                mess.Append((char)Utilities.StxValue);
                mess.Append("LA");
                mess.Append("|");
                mess.Append(FiasFields.FiasDate);
                mess.Append(DateTime.Now.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append(DateTime.Now.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Info(string.Format("Send link description message"));

            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while interpreting the Link start message");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        private void FiasLinkAlive()
        {
            try
            {
                // The DR request goes out only when Utilities asks for it and it has not been sent
                // before. The flag is set before the send, so a failed send is not retried.
                if (Utilities.HasToRequestDbSwapOnStartUp && !isDatabaseSwapAlreadyRequested)
                {
                    isDatabaseSwapAlreadyRequested = true;
                    StringBuilder mess = new StringBuilder();
                    mess.Append((char)Utilities.StxValue);
                    mess.Append("DR");
                    mess.Append("|");
                    mess.Append(FiasFields.FiasDate);
                    mess.Append(DateTime.Now.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                    mess.Append("|");
                    mess.Append(FiasFields.FiasTime);
                    mess.Append(DateTime.Now.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                    mess.Append("|");
                    mess.Append((char)Utilities.EtxValue);//etx - end of message

                    string toSendMess = mess.ToString();
                    LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                    _tcpConn.SendData(toSendMess);
                    LoggerNet.Log.Info(string.Format("Database synchronization request message sent"));
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while interpreting the Link start message");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Also sent from CloseConnection. Without a connection the send throws, and the error is
        /// logged here.
        /// </summary>
        private void FiasLinkEnd()
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("LE");
                mess.Append("|");
                mess.Append(FiasFields.FiasDate);
                mess.Append(DateTime.Now.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append(DateTime.Now.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Info(string.Format("Link end message sent"));

            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while interpreting the Link end message");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// The field names are appended back to back, with no separator, after the record-ID and
        /// field-list prefixes. The log line names the first field, not the command.
        /// </summary>
        private void SendFiasRecords(String command, params String[] records)
        {
            if (records.Length == 0)
            {
                return;
            }
            StringBuilder mess = new StringBuilder();
            //stx - start of message
            mess.Append((char)Utilities.StxValue);
            mess.Append("LR");
            mess.Append("|");
            mess.Append(FiasFields.RecIndicator);
            mess.Append(command);
            mess.Append("|");
            mess.Append(FiasFields.FieldList);
            foreach (string str in records)
            {
                mess.Append(str);
            }
            mess.Append("|");
            mess.Append((char)Utilities.EtxValue);//etx - end of message

            string toSendMess = mess.ToString();
            LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
            _tcpConn.SendData(toSendMess);
            LoggerNet.Log.Info(string.Format("Send link record for: " + records[0]));
            Thread.Sleep(200);

        }

        /// <summary>
        /// Only the DND and RoomRest fields act. DND y or Y sets '1' (away) and anything else sets
        /// '0'. RoomRest is trimmed and passed to RestrictPhone, where '0' restricts the phone to
        /// internal calls.
        /// </summary>
        private void FiasRoomEquipmentStat(string[] fieldsArr)
        {
            string dnd = string.Empty, extRestrict = string.Empty, roomNo = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.StartsWith(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                }
                else if (str.StartsWith(FiasFields.DND))
                {
                    dnd = str.Replace(FiasFields.DND, string.Empty);
                }
                else if (str.StartsWith(FiasFields.RoomRest))
                {
                    extRestrict = str.Replace(FiasFields.RoomRest, string.Empty);
                }
            }

            Extension dnCfg = FindExtension(roomNo);
            if (dnCfg == null)
            {
                LoggerNet.Log.Info(string.Format("Extension ext {0} doesn't exists in the system. Pms message failed", roomNo));
                return;
            }

            if (dnd != string.Empty)
            {
                SetDNStatus(dnCfg, dnd.ToLower() == "y" ? "1" : "0");
            }

            if (extRestrict != string.Empty)
            {
                RestrictPhone(dnCfg, extRestrict.Trim());
            }
        }

        /// <summary>
        /// The maid code goes out as the RoomStatus field of an RE record. The extension is not
        /// checked against the cache.
        /// </summary>
        private void FiasSendMaidCode(string dialCode, string extNo)
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("RE");
                mess.Append("|");
                mess.Append(FiasFields.RoomNO);
                mess.Append(extNo);
                mess.Append("|");
                mess.Append(FiasFields.RoomStatus);
                mess.Append(dialCode);
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Info(string.Format("Send made code {0} for extension: {1}", dialCode, extNo));
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the maid code for extension: " + extNo);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// VMStatus holds the new count, then the old count, each padded to two digits: 3 new of 5
        /// total gives '0302'. Counts over 99 make the field longer, since padding never truncates.
        /// </summary>
        private void FiasNewVMessNotif(Object obj)
        {
            try
            {
                Extension ext = obj as Extension;
                StringBuilder mess = new StringBuilder();
                //stx - start of message
                mess.Append((char)Utilities.StxValue);
                mess.Append("RE");
                mess.Append("|");
                mess.Append(FiasFields.RoomNO);
                mess.Append(ext.Number);
                mess.Append("|");
                mess.Append(FiasFields.VMStatus);
                mess.Append(ext.VoiceMailBox.New.ToString().PadLeft(2, '0') + (ext.VoiceMailBox.Total - ext.VoiceMailBox.New).ToString().PadLeft(2, '0'));
                mess.Append("|");
                mess.Append((char)Utilities.EtxValue);//etx - end of message
                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending new voice mail message notification");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Drops expired descriptors, then registers seqNo; Add throws if seqNo is already present.
        /// Expiry is checked only here, so stale entries stay until the next posting.
        /// </summary>
        private void addPostingSequence(int seqNo, PostingTypes postingType)
        {
            lock (sequenceDescriptorMap)
            {
                // Remove all elements with an expired timeout first.
                List<int> expiredKeys = new List<int>();
                foreach (KeyValuePair<int, SequenceDescriptor> pair in sequenceDescriptorMap)
                {
                    if (pair.Value.IsExpired)
                    {
                        expiredKeys.Add(pair.Key);
                    }
                }
                foreach (int key in expiredKeys)
                {
                    sequenceDescriptorMap.Remove(key);
                }

                sequenceDescriptorMap.Add(seqNo, new SequenceDescriptor(postingType));
            }
        }

        /// <summary>
        /// One-shot lookup: a found entry is removed, so a repeated reply for the same number gives
        /// Unknown. Entries past their timeout that were not pruned yet are still found.
        /// </summary>
        private PostingTypes getPostingType(int seqNo)
        {
            PostingTypes postingType;
            lock (sequenceDescriptorMap)
            {
                if (sequenceDescriptorMap.ContainsKey(seqNo))
                {
                    SequenceDescriptor sequenceDescriptor = sequenceDescriptorMap[seqNo];
                    sequenceDescriptorMap.Remove(seqNo);
                    postingType = sequenceDescriptor.PostingType;
                }
                else
                {
                    postingType = PostingTypes.Unknown;
                }
            }
            return postingType;
        }

        /// <summary>
        /// A sequence number is required: an empty or non-numeric value throws before any logging,
        /// and InterPretFidelioMess catches it. AnswStat 'ok' in any case logs 'accepted'; anything
        /// else logs 'NOT accepted'.
        /// </summary>
        private void FiasPostingAccepted(string[] fieldsArr)
        {
            string roomNo = string.Empty, time = string.Empty, date = string.Empty, answerStat = string.Empty, sequenceNumber = string.Empty;

            foreach (string str in fieldsArr)
            {
                if (str.Contains(FiasFields.RoomNO))
                {
                    roomNo = str.Replace(FiasFields.RoomNO, string.Empty);
                }
                else if (str.Contains(FiasFields.FiasDate))
                {
                    date = str.Replace(FiasFields.FiasDate, string.Empty);
                }
                else if (str.Contains(FiasFields.FiasTime))
                {
                    time = str.Replace(FiasFields.FiasTime, string.Empty);
                }
                else if (str.Contains(FiasFields.AnswStat))
                {
                    answerStat = str.Replace(FiasFields.AnswStat, string.Empty);
                }
                else if (str.Contains(FiasFields.SequenceNo))
                {
                    sequenceNumber = str.Replace(FiasFields.SequenceNo, string.Empty);
                }
            }

            PostingTypes postingType = getPostingType(Convert.ToInt32(sequenceNumber));
            string postingRespMsg = string.Format("{0}|Posting {1}accepted from extension {2} with sequence number {3}", DateTime.Now.ToString("yy:MM:dd HH:mm:ss"),
                        answerStat.Trim().ToLower().Equals("ok") ? "" : "NOT ", roomNo, sequenceNumber);
            switch (postingType)
            {
                case PostingTypes.Minibar:
                    {
                        WriteMiniBarLog(postingRespMsg);
                        break;
                    }
                case PostingTypes.CallCharge:
                    {
                        WriteCallChargeLog(postingRespMsg);
                        break;
                    }
                default:
                    {
                        LoggerNet.Log.Error(string.Format("Posting response arrived for sequence '{0}', but posting type could not be matched.", sequenceNumber));
                        break;
                    }
            }
        }


        /// <summary>
        /// PS posting with post type M. It has one MinibarArticle/NoOfArticles pair per article,
        /// split as in SendMiniBarCode, then date, time and sequence number. The sequence number is
        /// registered before the message is built, so the PA reply can be matched. Any exception,
        /// such as an unknown article code, aborts the send.
        /// </summary>
        private void FiasSendMinibar(string dialCode, string extNo)
        {
            try
            {
                StringBuilder mess = new StringBuilder();
                mess.Append((char)Utilities.StxValue);
                mess.Append("PS");
                mess.Append("|");
                mess.Append(FiasFields.RoomNO);
                mess.Append(extNo);
                mess.Append("|");
                mess.Append(FiasFields.PostType);
                mess.Append("M");
                mess.Append("|");

                int seqNo = Interlocked.Increment(ref _seqNo);
                addPostingSequence(seqNo, PostingTypes.Minibar);

                string[] splitedphrase = dialCode.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = _miniBarDirection; i < splitedphrase.Length; i += 2)
                {
                    mess.Append(FiasFields.MinibarArticle);
                    mess.Append(splitedphrase[i]);
                    mess.Append("|");
                    mess.Append(FiasFields.NoOfArticles);
                    string num = _miniBarDirection == 0 ? splitedphrase[i + 1] : splitedphrase[i - 1];//if send minibar at the end of transaction
                    //then i will send the sum of items bought
                    mess.Append(num);
                    mess.Append("|");
                    WriteMiniBarLog(string.Format("{0}|Send {1} item(s) request for minibar code {2}[{3}] from extension {4} with sequence no {5}",
                        DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss"), num, splitedphrase[i], _miniBarCodes[splitedphrase[i]], extNo, seqNo));
                }

                DateTime nowTime = DateTime.Now;
                mess.Append(FiasFields.FiasDate);
                mess.Append(nowTime.ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.FiasTime);
                mess.Append(nowTime.ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                mess.Append("|");
                mess.Append(FiasFields.SequenceNo);
                mess.Append(seqNo);
                mess.Append("|");

                mess.Append((char)Utilities.EtxValue);//etx - end of message

                string toSendMess = mess.ToString();
                LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                _tcpConn.SendData(toSendMess);
                LoggerNet.Log.Info(string.Format("Send minibar code {0} for extension: {1}", dialCode, extNo));
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the minibar code for extension: " + extNo);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Sends nothing itself: it queues a database lookup due _callHistInt + 30 s from now for
        /// the extension. seconds is only logged.
        /// </summary>
        private void FiasSendExtLineCost(int seconds, DN dnNo, DateTime ansTime)
        {
            try
            {
                LoggerNet.Log.Info(string.Format("Send external line cost for extension: {0} with taking time: {1}", dnNo, seconds));
                if (ansTime.Year < 1000)
                {
                    // An answer time with a year below 1000 is moved into the current year: year 1
                    // gets the current year minus 1 added.
                    ansTime = ansTime.AddYears(DateTime.Now.Year - ansTime.Year);
                }
                DateTime checkTime = DateTime.Now;
                checkTime = checkTime.AddSeconds(_callHistInt + 30);
                _scheduledCostCalls.Enqueue(new SheduledCostCall(ansTime, checkTime, dnNo.Number));
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the external line cost for extension: " + dnNo.Number);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Run by CheckWakeUpCalls when the lookup is due. It reads the first call-history row for
        /// the extension with a positive cost, lasting over about 1 s and answered within 2 s of
        /// the recorded answer time. It posts that row as PS type C with a new sequence number.
        /// Without a row, only an error is logged.
        /// </summary>
        private void FiasSendExtLineCost(SheduledCostCall sheduledCostCall)
        {
            string extNum = sheduledCostCall.ExtNo;
            try
            {
                // ToLocalTime treats an Unspecified time as UTC and leaves a Local one as it is.
                DateTime localAnswTime = sheduledCostCall.AnswTime.ToLocalTime();
                string query = "select to_no, starttime, totalcost, duration from callhistory3 where from_no = '" + (extNum ?? string.Empty).Replace("'", "''") + "' and totalcost > 0 " +
                    "and duration > '00:00:00.999' and answertime >= '" + localAnswTime.AddSeconds(-2).ToString("yyyy-MM-ddTHH:mm:ss", Utilities.EnCulture) +
                    "' and answertime <= '" + localAnswTime.AddSeconds(2).ToString("yyyy-MM-ddTHH:mm:ss", Utilities.EnCulture) + "'";

                DataSet nQuery = Utilities.ExecQuery(query);
                if (nQuery != null && nQuery.Tables.Count > 0 && nQuery.Tables[0].Rows.Count > 0 && nQuery.Tables[0].Columns.Count > 0)
                {
                    DataRow rowRes = nQuery.Tables[0].Rows[0];
                    string total;
                    try
                    {
                        // A decimal column is rounded to 2 places; any other type is used as its
                        // text.
                        total = Math.Round((Decimal)rowRes["totalcost"], 2).ToString();
                    }
                    catch
                    {
                        total = rowRes["totalcost"].ToString();
                    }

                    // Examples: 12.5 becomes '12' and '5', then '1250'. 3.456 rounds to 3.46 and
                    // gives '346'. 0.5 gives '050' and then '50'. A total without '.' gets '00'
                    // appended, so 7 gives '700'. A value made only of zeros ends as an empty
                    // string.
                    string before = total.Contains(".") ? total.Substring(0, total.IndexOf(".")) : total;
                    string after = total.Contains(".") ? total.Substring(total.IndexOf(".") + 1) : string.Empty;

                    if (after.Length < 2)
                    {// pad total to the right with 0
                        after = after.PadRight(2, '0');
                    }
                    else if (after.Length > 2)
                    {// take only 2 deciamls
                        after = after.Remove(2);
                    }

                    total = before + after;
                    for (; total.StartsWith("0"); total = total.Substring(1)) ;// remove 0 from the left

                    // The type check runs before a sequence number is taken, so an aborted row
                    // uses none.
                    if (nQuery.Tables[0].Columns["duration"].DataType != typeof(TimeSpan))
                    {
                        LoggerNet.Log.Error("The duration obtained from database could not be converted to TimeSpan, " +
                            "call information will not be sent to PMS.");
                        return;
                    }

                    TimeSpan duration = (TimeSpan)rowRes["duration"];

                    int seqNo = Interlocked.Increment(ref _seqNo);
                    addPostingSequence(seqNo, PostingTypes.CallCharge);

                    StringBuilder msgBuilder = new StringBuilder();
                    msgBuilder.Append((char)Utilities.StxValue);
                    msgBuilder.Append("PS");
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.RoomNO);
                    msgBuilder.Append(extNum);
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.TotalAmount);
                    msgBuilder.Append(total);
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.FiasDate);
                    msgBuilder.Append(((DateTime)rowRes["starttime"]).ToString("yyMMdd", DateTimeFormatInfo.InvariantInfo));
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.FiasTime);
                    msgBuilder.Append(((DateTime)rowRes["starttime"]).ToString("HHmmss", DateTimeFormatInfo.InvariantInfo));
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.SequenceNo);
                    msgBuilder.Append(seqNo);
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.DialedDigits);
                    msgBuilder.Append(rowRes["to_no"].ToString());
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.PostType);
                    msgBuilder.Append("C");
                    msgBuilder.Append("|");
                    msgBuilder.Append(FiasFields.Duration);
                    // The duration is hhmmss from the TimeSpan's components: 1 h 2 min 5 s gives
                    // '010205'.
                    msgBuilder.Append(string.Format("{0:D2}{1:D2}{2:D2}", duration.Hours, duration.Minutes, duration.Seconds));
                    msgBuilder.Append("|");
                    msgBuilder.Append((char)Utilities.EtxValue);//etx - end of message

                    WriteCallChargeLog(string.Format("{0}|Sending call charge information from extension {1} to destination {2} with sequence no {3}",
                        DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss"), extNum, rowRes["to_no"], seqNo));

                    string toSendMess = msgBuilder.ToString();
                    LoggerNet.Log.Debug("Sending message to PMS: " + toSendMess);
                    _tcpConn.SendData(toSendMess);
                    LoggerNet.Log.Info(string.Format("Call charge information successfully sent for extension: {0} to destination {1} with sequence no {2}",
                        extNum, rowRes["to_no"], seqNo));

                }
                else
                {
                    LoggerNet.Log.Error("The following query failed to obtain data from database: " + query);
                }
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while sending the external line cost for extension: " + extNum);
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
        }

        #region Support Functions

        /// <summary>
        /// Returns the text before the first '|'. It throws ArgumentOutOfRangeException when there
        /// is none.
        /// </summary>
        private string GetRecordID(string mess)
        {
            return mess.Substring(0, mess.IndexOf('|'));
        }

        /// <summary>
        /// Splits the name at its first space into first and last name and stamps STARTTIME with
        /// the current time. It then sets logged off with the AvProfile profile, allows external
        /// calls (Internal false), saves, refreshes the caches and regenerates the phone book. A
        /// null extension is a no-op; other errors reach the caller.
        /// </summary>
        private void CheckIn(Extension ext, string name)
        {
            if (ext == null)
            {
                return;
            }
            try
            {
                LoggerNet.Log.Trace("Check in for extension: " + ext.Number + " with name: " + name);
                // With a single token, only FirstName is set and LastName keeps its old value.
                string[] splitInfo = name.Split(new char[] { ' ' }, 2);
                if (splitInfo.Length > 1)
                {
                    ext.FirstName = splitInfo[0].Trim();
                    ext.LastName = splitInfo[1].Trim();
                }
                else
                {
                    ext.FirstName = name;
                }

                // STARTTIME is created at the first check-in of an extension and reused later.
                // CheckOutRoom empties it.
                DNProperty startTimeProp = ext.GetPropertyByName("STARTTIME");
                if (startTimeProp == null)
                {
                    startTimeProp = ext.CreateProperty();
                    startTimeProp.Description = "Start time for the check in extension";
                    startTimeProp.Name = "STARTTIME";
                    startTimeProp.Type = PropertyType.String;
                }
                startTimeProp.Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Utilities.EnCulture);
                startTimeProp.Save();

                ext.UserStatus = UserStatusType.LoggedOff;
                SetCurrProf(ext, ConfigurationManager.AppSettings["AvProfile"]);
                ext.Internal = false;
                ext.Save();
                UpdateExt(ext);
                Utilities.GeneratePhoneBook(ext);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Resets the room: names, mail address, caller ID, status and profile, external calls
        /// blocked, mailbox counters and STARTTIME. It saves before it touches wake-up calls and
        /// voice-mail folders, so a failure there leaves the extension already reset. A null
        /// extension is a no-op.
        /// </summary>
        private void CheckOutRoom(Extension ext)
        {
            if (ext == null)
            {
                return;
            }

            try
            {
                LoggerNet.Log.Trace("Check out for extension: " + ext.Number + " with name: " + ext.FirstName + " " + ext.LastName);

                ext.FirstName = string.Empty;
                ext.LastName = string.Empty;
                // The voice-mail e-mail option is reset only when an address was set.
                if (ext.EmailAddress != string.Empty)
                {// delete the set email adress
                    ext.EmailAddress = string.Empty;
                    ext.VMEmailOptions = VMEmailOptionsType.NoVMByEmail;
                }
                ext.OutboundCallerID = string.Empty;
                ext.UserStatus = UserStatusType.LoggedOff;
                SetCurrProf(ext, ConfigurationManager.AppSettings["AvProfile"]);
                ext.Internal = true;                        // restrict external line calls
                ext.VoiceMailBox = new VMBInformation(0, 0);// clear the voice mail message
                DNProperty startTimeProp = ext.GetPropertyByName("STARTTIME");
                if (startTimeProp != null)
                {
                    startTimeProp.Value = string.Empty;
                    startTimeProp.Save();
                }

                ext.Save();
                UpdateExt(ext);

                //delete wake-up calls and also the flags
                if (_wakeUpCalls.ContainsKey(ext.Number))
                {
                    try
                    {
                        DelWakeupCall(ext.Number);
                    }
                    catch (Exception e)
                    {
                        LoggerNet.Log.Error("Error when deleting the wakeup call");
                        LoggerNet.Log.Exception(e);
                    }
                    _wakeUpCalls.Remove(ext.Number);
                }

                //clear voice mail box
                string voiceMailDir = Path.Combine(Path.Combine(Utilities.DataFolder, Utilities.VoiceMail), ext.Number);
                if (Directory.Exists(voiceMailDir))
                {
                    Directory.Delete(voiceMailDir, true);
                }

                string voiceMailDataDir = Path.Combine(Path.Combine(Utilities.DataFolder, Utilities.VoiceMailData), ext.Number);
                if (Directory.Exists(voiceMailDataDir))
                {
                    Directory.Delete(voiceMailDataDir, true);
                }

                Utilities.GeneratePhoneBook(ext);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// '0' means logged off with AvProfile; any other value means logged on with AwayProfile.
        /// CheckWakeUpCalls relies on this pair to lift and restore the away state around a wake-up
        /// call.
        /// </summary>
        private void SetDNStatus(Extension ext, string stat)
        {
            if (ext != null)
            {
                ext.UserStatus = stat.Equals("0") ? UserStatusType.LoggedOff : UserStatusType.LoggedOn;
                if (ext.UserStatus == UserStatusType.LoggedOn)
                {
                    SetCurrProf(ext, ConfigurationManager.AppSettings["AwayProfile"]);
                }
                else
                {
                    SetCurrProf(ext, ConfigurationManager.AppSettings["AvProfile"]);
                }

                ext.Save();
                LoggerNet.Log.Trace("Set dnd status for extension:" + ext.Number + " dnd status: " + ext.UserStatus.ToString());
                UpdateExt(ext);
            }
        }

        /// <summary>
        /// A missing profile is logged and the current profile stays. The caller still saves the
        /// extension.
        /// </summary>
        internal static void SetCurrProf(Extension ext, string profName)
        {
            FwdProfile fwdProf = GetFwProfileByName(ext, profName);
            if (fwdProf != null)
            {
                ext.CurrentProfile = fwdProf;
            }
            else
            {
                LoggerNet.Log.Error(String.Format("The profile couldn't be set because the '{0}' profile doesn't exists", profName));
            }

        }

        /// <summary>
        /// Returns the first profile whose name equals profileName exactly, by ordinal,
        /// case-sensitive comparison, or null.
        /// </summary>
        private static FwdProfile GetFwProfileByName(Extension ext, string profileName)
        {
            foreach (FwdProfile fw in ext.FwdProfiles)
            {
                if (fw.Name == profileName)
                {
                    return fw;
                }
            }

            return null;
        }

        /// <summary>
        /// '0' sets Internal true, which limits the phone to internal calls; any other value sets
        /// it to false.
        /// </summary>
        private void RestrictPhone(Extension ext, string stat)
        {
            if (ext != null)
            {
                ext.Internal = stat.Equals("0");
                ext.Save();
                LoggerNet.Log.Trace("Restrict phone for extension:" + ext.Number +
                        " Extension Restricted: " + ext.Internal.ToString());
                UpdateExt(ext);
            }
        }

        /// <summary>
        /// Works only for a checked-in room, meaning one with a first or last name set. The first
        /// name is always replaced, even with an empty one; the last name only when a non-empty one
        /// is given.
        /// </summary>
        private void SetName(Extension ext, string fName, string lName)
        {

            if (ext == null)
            {
                return;
            }

            if (ext.FirstName.Trim() == string.Empty && ext.LastName.Trim() == string.Empty)
            {
                LoggerNet.Log.Error("The extension: " + ext.Number + " should be first check in and the name can be changed");
                return;
            }

            try
            {
                ext.FirstName = fName;
                if (lName != string.Empty)
                {
                    ext.LastName = lName;
                }
                ext.Save();
                LoggerNet.Log.Trace("Set name for extension:" + ext.Number + " first Name: " + ext.FirstName + " last name: " + ext.LastName);
                UpdateExt(ext);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Only Fidelio is told about removals; the other protocols do nothing here.
        /// </summary>
        private void ClearWakeupCall(string extNo)
        {
            switch (_currProtocol)
            {
                case SuppProtocols.Fidelio:
                    FiasSendClear(extNo);
                    break;
            }
        }

        /// <summary>
        /// Clears the new-message count and keeps Total, but only when asked to and New &gt; 0. For
        /// example, 2 new of 7 becomes 0 new of 7.
        /// </summary>
        private void MessWaitingStat(bool delNewMess, Extension ext)
        {
            try
            {

                if (ext == null)
                {
                    return;
                }
                if (delNewMess && ext.VoiceMailBox != null && ext.VoiceMailBox.New > 0)
                {//turn of the message waiting stat
                    LoggerNet.Log.Info("Received message waiting for extension: " + ext.Number);
                    ext.VoiceMailBox = new VMBInformation(ext.VoiceMailBox.Total, 0);
                    lock (_voiceMailDict)
                    {
                        if (_voiceMailDict.ContainsKey(ext))
                        {
                            _voiceMailDict[ext] = ext.VoiceMailBox;
                        }
                    }
                    ext.Save();
                    UpdateExt(ext);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion


        /// <summary>
        /// Appends a line and flushes. When the file grows past Utilities.MaxMinibarLogSize it is
        /// emptied, so the log starts over instead of rotating. The size test sees only what has
        /// already reached the stream.
        /// </summary>
        private void WriteMiniBarLog(string message)
        {
            _miniBarLogWriter.WriteLine(message);
            if (_miniBarLogWriter.BaseStream.Length > Utilities.MaxMinibarLogSize)
            {
                _miniBarLogWriter.BaseStream.SetLength(0);
            }
            _miniBarLogWriter.Flush();
        }

        /// <summary>
        /// Same scheme as WriteMiniBarLog, with the call-charge size limit.
        /// </summary>
        private void WriteCallChargeLog(string message)
        {
            _callChargeLogWriter.WriteLine(message);
            if (_callChargeLogWriter.BaseStream.Length > Utilities.MaxCallChargeLogSize)
            {
                _callChargeLogWriter.BaseStream.SetLength(0);
            }
            _callChargeLogWriter.Flush();
        }

        #endregion

        #region non-Message dependant helper functions

        /// <summary>
        /// Shutdown: sends LE and waits 1 s, then ends the main loop. It disconnects the PMS, the
        /// pipe and the web server, closes the mutex, the semaphore and the static log writers, and
        /// finally the database connection. A failure in any step skips the steps after it and is
        /// logged.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                FiasLinkEnd();
                Thread.Sleep(1000);
                // Clearing _running ends the main loop at its next test, which can only happen
                // after the pause event is set.
                _running = false;
                if (_tcpConn != null)
                {
                    _tcpConn.Disconnect();
                }
                if (_voiceMailConn != null)
                {
                    _voiceMailConn.Disconnect();
                }
                if (_pipeServer != null)
                {
                    _pipeServer.CloseConnection();
                }
                if (_httpServer != null)
                {
                    _httpServer.Disconnect();
                }
                if (_fileLockMutex != null)
                {
                    _fileLockMutex.Close();
                }
                if (_messQueueSem != null)
                {
                    _messQueueSem.Close();
                }
                if (_miniBarLogWriter != null)
                {
                    _miniBarLogWriter.Close();
                }
                if (_callChargeLogWriter != null)
                {
                    _callChargeLogWriter.Close();
                }

                Utilities.CloseDBConn();

                LoggerNet.Log.Trace("Closed Connection");
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("Error when closing the connection:");
                LoggerNet.Log.Exception(e);
            }
        }

        /// <summary>
        /// Removes numbers from _wakeUpCalls and their nodes from the XML file under the named
        /// mutex, waiting at most 2 s for it. A pipe 'rem' acknowledgement goes out only for
        /// numbers that had a node. Empty input returns at once.
        /// </summary>
        private void DelWakeupCall(params string[] numbers)
        {
            if (numbers.Length == 0)
            {
                return;
            }

            // After the 2 s timeout the file is edited without the lock, and the finally block
            // then skips the release.
            bool locked = _fileLockMutex.WaitOne(2000, false);

            try
            {
                XmlDocument xDoc = new XmlDocument();
                if (File.Exists(_wakeUpCallsXmlPath))
                {
                    xDoc.Load(_wakeUpCallsXmlPath);
                }
                else
                {
                    LoggerNet.Log.Info("The following file cannot be found:" + _wakeUpCallsXmlPath);
                    return;
                }

                XmlNode nodeWakeUpCalls = xDoc.SelectSingleNode("WakeUpCalls");

                foreach (string number in numbers)
                {
                    _wakeUpCalls.Remove(number);
                    XmlNode nodeExtension = xDoc.SelectSingleNode(string.Format("WakeUpCalls/Extension[@value='{0}']", number));

                    if (nodeExtension != null)
                    {
                        nodeWakeUpCalls.RemoveChild(nodeExtension);
                        _pipeServer.SendMessage("ACK" + number + ";rem#");
                    }
                }

                xDoc.Save(_wakeUpCallsXmlPath);
                LoggerNet.Log.Info("Save xml");
            }
            catch (Exception e)
            {
                LoggerNet.Log.Error("An error occurred while deleting the wake-up calls");
                LoggerNet.Log.Error("Error message: " + e.Message);
                LoggerNet.Log.Exception(e);
            }
            finally
            {
                if (locked)
                {
                    _fileLockMutex.ReleaseMutex();
                }
            }
        }
        #endregion
    }
}
