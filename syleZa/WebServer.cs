/*
 * Runs a small HTTP listener on the loopback interface that an IVR calls with GET requests
 * carrying dr, from and to query parameters, and turns the dialed "to" value into a hotel action.
 * Start reads the phone-system parameters and the minibar list from the configuration file, binds
 * the listener, and starts a background thread in StartListen that accepts sockets and passes each
 * one to HandleConnection on the thread pool. HandleConnection strips the configured prefix and
 * sorts the rest into a ten-character wake-up code, a star-separated minibar code, a listed maid
 * code or a rejected code, answers the IVR, then raises WakeUpEvent, MinibarEvent or MaidEvent. A
 * ReaderWriterLock guards the prefix, media paths and minibar dictionary, which the reload path
 * and the request threads share. Disconnect stops the listener and clears the minibar codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using LoggerNet;
using TCX.Configuration;

namespace syleZa
{
    /// <summary>
    /// The web server for the hotel application. Receives dial codes from IVR
    /// </summary>
    internal class WebServer
    {
        #region private fields

        /// <summary>
        /// Background thread running StartListen; Disconnect waits for it and aborts it if it has
        /// not ended.
        /// </summary>
        private Thread _listenerTh;
        /// <summary>
        /// Null until Start binds it and null again after Disconnect; IsRunning reports only on
        /// this reference.
        /// </summary>
        private TcpListener myListener;
        /// <summary>
        /// Milliseconds each lock acquisition waits before ReaderWriterLock throws
        /// ApplicationException; every accessor catches that and carries on without the lock.
        /// </summary>
        private static int RWLTimeOut = 500;
        /// <summary>
        /// Event owned by the caller; StartListen blocks on it after each accept, so resetting it
        /// holds accepted connections unhandled until it is set again.
        /// </summary>
        private ManualResetEvent _pause;
        private int _port;
        /// <summary>
        /// Start index for the minibar token check in HandleConnection: 0 checks tokens 0, 2, 4
        /// against the code list, 1 checks tokens 1, 3, 5.
        /// </summary>
        private int _miniBarDirection;
        /// <summary>
        /// False when the minibar parameter is missing or trims to "0"; decides whether the code
        /// list is read from the file.
        /// </summary>
        private bool _useMinibar;
        /// <summary>
        /// Access-code prefix that a dialed string must begin with; HandleConnection removes it
        /// before classifying the rest.
        /// </summary>
        private string _prefix;
        private string _faildMediaFile;
        private string _succMediaFile;
        /// <summary>
        /// Raw minibar parameter value, stored exactly as read.
        /// </summary>
        private string _miniBarOpt;
        /// <summary>
        /// Handlers receive the code without the prefix and the calling extension taken from the
        /// "from" query parameter.
        /// </summary>
        public delegate void DialCodeDelegate(string dialcode, string dnNo);
        /// <summary>
        /// The bool result picks the HTTP answer: true gives 200 with a confirmation, false gives
        /// 500.
        /// </summary>
        public delegate bool WakeUpDelegate(string dialcode, string extNo);
        private event DialCodeDelegate MaidCodeEvent;
        private event DialCodeDelegate MiniBarCodeEvent;
        private event WakeUpDelegate WakeUpCallEvent;
        /// <summary>
        /// Maps trimmed id attributes to trimmed names; Start hands out this same instance, so
        /// callers see later reloads and clears.
        /// </summary>
        private Dictionary<string, string> _miniBarCodes;
        /// <summary>
        /// Codes that a dialed string must match exactly to count as a maid code; Start replaces
        /// null with an empty list.
        /// </summary>
        private List<string> _maidCodes;
        /// <summary>
        /// Extensions keyed by number; the "from" value is looked up here to store the ROOMSTAT
        /// property.
        /// </summary>
        private Dictionary<string, Extension> _extDict;
        private readonly ReaderWriterLock _rwl;
        /// <summary>
        /// Mutex shared with other code that touches the configuration file; ReadMinibarCodes takes
        /// it around the read.
        /// </summary>
        private readonly Mutex _fileLockMutex;
        #endregion

        /// <summary>
        /// Fires off when a valid maid code has been entered
        /// </summary>
        public event DialCodeDelegate MaidEvent
        {
            // Synchronized makes each add and remove lock this instance, so subscriptions from
            // several threads do not overwrite each other; the other two events work the same way.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { MaidCodeEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { MaidCodeEvent -= value; }
        }

        /// <summary>
        /// Fires off when a valid minibar code has been entered
        /// </summary>
        public event DialCodeDelegate MinibarEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { MiniBarCodeEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { MiniBarCodeEvent -= value; }
        }

        /// <summary>
        /// Fires off when a wake up call has been entered
        /// </summary>
        public event WakeUpDelegate WakeUpEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { WakeUpCallEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { WakeUpCallEvent -= value; }
        }

        /// <summary>
        /// Creates a new instance of the web server
        /// </summary>
        public WebServer(Mutex fileMutex, ManualResetEvent pause, int minibarDirection, Dictionary<string, Extension> extDict)
        {
            // Any exception is logged and swallowed, leaving the remaining fields at their
            // defaults.
            try
            {
                // The port stays 0 until Start reads a non-zero value from the configuration.
                _port = 0;
                _miniBarDirection = minibarDirection;
                Log.Info(string.Format("Set ctor minibar direction {0}", _miniBarDirection));
                _pause = pause;
                _miniBarCodes = new Dictionary<string, string>();
                _extDict = extDict;
                _miniBarOpt = string.Empty;
                _prefix = string.Empty;
                // Every locked accessor depends on this lock, so it must exist before any property
                // is used.
                _rwl = new ReaderWriterLock();
                _fileLockMutex = fileMutex;
            }
            catch (Exception e)
            {
                Log.Error("An Exception occurred while initializing the web server");
                Log.Exception(e);
            }
        }

        /// <summary>
        /// The web server port
        /// </summary>
        public int WebPort
        {
            get
            {
                return _port;
            }
        }

        /// <summary>
        /// The hotel dial code value
        /// </summary>
        public string DialCode
        {
            // The getter is private; only HandleConnection reads the prefix. On lock timeout it
            // returns the value without the lock.
            private get
            {
                try
                {
                    _rwl.AcquireReaderLock(RWLTimeOut);
                    try
                    {
                        return _prefix;
                    }
                    finally
                    {
                        _rwl.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException)
                {
                    return _prefix;
                }
            }
            set
            {
                // Comparing before locking skips the writer lock when the value has not changed.
                if (_prefix == value)
                    return;

                try
                {
                    _rwl.AcquireWriterLock(RWLTimeOut);
                    try
                    {
                        _prefix = value;
                    }
                    finally
                    {
                        _rwl.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException)
                {
                    // On lock timeout the value is written without the lock.
                    _prefix = value;
                }
            }
        }

        /// <summary>
        /// The success confirmation media
        /// </summary>
        public string SuccessMedia
        {
            // Same lock and timeout pattern as DialCode; HandleConnection places this path into
            // the template for accepted codes.
            private get
            {
                try
                {
                    _rwl.AcquireReaderLock(RWLTimeOut);
                    try
                    {
                        return _succMediaFile;
                    }
                    finally
                    {
                        _rwl.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException)
                {
                    return _succMediaFile;
                }
            }
            set
            {
                if (_succMediaFile == value)
                    return;

                try
                {
                    _rwl.AcquireWriterLock(RWLTimeOut);
                    try
                    {
                        _succMediaFile = value;
                    }
                    finally
                    {
                        _rwl.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException)
                {
                    _succMediaFile = value;
                }
            }
        }

        /// <summary>
        /// The failed confirmation media
        /// </summary>
        public string FailedMedia
        {
            // Same pattern again; this path goes into the template for rejected codes.
            private get
            {
                try
                {
                    _rwl.AcquireReaderLock(RWLTimeOut);
                    try
                    {
                        return _faildMediaFile;
                    }
                    finally
                    {
                        _rwl.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException)
                {
                    return _faildMediaFile;
                }
            }
            set
            {
                if (_faildMediaFile == value)
                    return;

                try
                {
                    _rwl.AcquireWriterLock(RWLTimeOut);
                    try
                    {
                        _faildMediaFile = value;
                    }
                    finally
                    {
                        _rwl.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException)
                {
                    _faildMediaFile = value;
                }
            }
        }

        /// <summary>
        /// The minibar code direction
        /// </summary>
        public int MiniBarDirection
        {
            // Read and written without the lock, unlike the string properties.
            private get
            {
                return _miniBarDirection;
            }
            set
            {
                _miniBarDirection = value;
            }
        }

        /// <summary>
        /// Checks whether the webserver is already running
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return myListener != null;
            }
        }

        /// <summary>
        /// The minibar codes loaded by the web server
        /// </summary>
        public string MiniBaropt
        {
            get
            {
                return _miniBarOpt;
            }
        }

        /// <summary>
        /// The reader-writer lock for the webserver
        /// </summary>
        public ReaderWriterLock RWLock
        {
            // Exposes the same lock used internally, so outside code that takes it shares the same
            // mutual exclusion as the request handlers.
            get
            {
                return _rwl;
            }
        }

        /// <summary>
        /// The reader-writer lock timeout
        /// </summary>
        public static int RWTimeOut
        {
            get { return RWLTimeOut; }
        }

        /// <summary>
        /// Reloads from the configuration page, the number of supported minibar codes
        /// </summary>
        /// <param name="prmValue"></param>
        public void LockReloadMBarOpts(string prmValue)
        {
            // The writer lock waits for request threads holding reader locks, so a handler never
            // checks codes against a half-cleared dictionary; on timeout the reload runs unlocked.
            try
            {
                _rwl.AcquireWriterLock(RWLTimeOut);
                try
                {
                    ReloadMinibarOpts(prmValue);
                }
                finally
                {
                    _rwl.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)
            {
                ReloadMinibarOpts(prmValue);
            }
        }

        private void ReloadMinibarOpts(string prmValue)
        {
            // prmValue must not be null. " 0 " trims to "0" and disables the minibar, which clears
            // the codes; any other value, "3" or even empty, enables it and rereads the codes from
            // the file.
            _useMinibar = !prmValue.Trim().Equals("0");
            _miniBarOpt = prmValue;

            if (_useMinibar == false)
            {
                _miniBarCodes.Clear();
                return;
            }

            ReadMinibarCodes();
        }

        /// <summary>
        /// Starts the web server by reading all necessary parameters and binding to a specific port
        /// </summary>
        /// <param name="maidCodes">The configured maid codes</param>
        /// <param name="miniBarCodes">The configured minibars codes</param>
        public void Start(List<string> maidCodes, out Dictionary<string, string> miniBarCodes, params bool[] logErrs)
        {
            // Assigned first so the caller gets the live dictionary even when Start returns early.
            miniBarCodes = _miniBarCodes;
            // The flag is optional and defaults to true; passing false silences only the
            // configuration messages below, while exceptions are still logged.
            var shouldLogErr = logErrs.Length > 0 ? logErrs[0] : true;

            try
            {
                _maidCodes = maidCodes ?? (new List<string>());
                PhoneSystem ps = PhoneSystem.Root;

                //return if dial codes are disabled
                Parameter par = ps.GetParameterByName(ParameterDefinitions.EnDialCode.Name);
                // A missing parameter or "0" returns before binding, so myListener stays null and
                // IsRunning stays false.
                if (par == null || par.Value.Equals("0"))
                {
                    if (shouldLogErr)
                        Log.Info("The web server was not started because the dial codes are disabled");
                    return;
                }

                //checks if a valid prefix was set (from configuration)
                par = ps.GetParameterByName(ParameterDefinitions.HotelAccessCode.Name);
                // A non-empty value sets the prefix; an empty value keeps the prefix from an
                // earlier Start and continues; only a missing parameter stops startup.
                if (par != null && par.Value != string.Empty)
                    _prefix = par.Value;
                else if (par == null)
                {
                    if (shouldLogErr)
                        Log.Error("The web server stopped. Please configure a prefix in the configuration page");
                    return;
                }

                //checks if the external dr has been specified
                par = ps.GetParameterByName(ParameterDefinitions.HotelWebSrvPort.Name);
                // A value that converts to 0 stops startup. An empty value keeps a port set by an
                // earlier Start, and stops when none was set, because _port is still 0.
                if (par != null && par.Value != string.Empty)
                {
                    _port = Utilities.StringToInt(par.Value);
                    //the port cannot be 0
                    if (_port == 0)
                    {
                        if (shouldLogErr)
                            Log.Error("The web server stopped. Please configure a DR to be used for maid codes and minibar functions");
                        return;
                    }
                }
                else if (par == null || _port == 0)
                {
                    if (shouldLogErr)
                        Log.Error("The web server stopped. Please configure a DR to be used for maid codes and minibar functions");
                    return;
                }

                //checks if a success media file has been configured
                par = ps.GetParameterByName(ParameterDefinitions.HotelSuccFile.Name);
                // Same rule as the prefix: empty keeps the earlier path, which is null on the
                // first Start, and a missing parameter stops.
                if (par != null && par.Value != string.Empty)
                    _succMediaFile = par.Value;
                else if (par == null)
                {
                    if (shouldLogErr)
                        Log.Error("The web server stopped. Please configure a success media file in the configuration page");
                    return;
                }

                //checks if a failed media file has been configured
                par = ps.GetParameterByName(ParameterDefinitions.HotelFailFile.Name);
                // Same rule for the failure media path.
                if (par != null && par.Value != string.Empty)
                    _faildMediaFile = par.Value;
                else if (par == null)
                {
                    if (shouldLogErr)
                        Log.Error("The web server stopped. Please configure a failed media file in the configuration page");
                    return;
                }

                //checks if minibar is enabled from the configuration
                par = ps.GetParameterByName(ParameterDefinitions.UseMinibar.Name);
                // The flag and the raw value come from the same parameter; the code list is read
                // only when the flag is true.
                _useMinibar = par != null && !par.Value.Trim().Equals("0");

                //reads the number of minibar codes from configuration
                if (par != null)
                    _miniBarOpt = par.Value;

                //reads the contents of the configuration file
                if (_useMinibar)
                    ReadMinibarCodes();

                //start the web server
                myListener = new TcpListener(IPAddress.Loopback, _port);
                // Bound to the loopback address, so only clients on this machine can connect.
                myListener.Start();

                Log.Info("Web Server Running... listening on port " + _port);

                // A background thread does not keep the process alive when the owner exits without
                // calling Disconnect.
                _listenerTh = new Thread(StartListen);
                _listenerTh.IsBackground = true;
                _listenerTh.Start();
            }
            catch (Exception e)
            {
                Log.Error("An Exception occurred while initializing the web server");
                Log.Exception(e);
            }
        }

        //Reads the minibar codes from the configuration file
        private void ReadMinibarCodes()
        {
            // Clearing first means that if the file cannot be read, the dictionary stays empty and
            // every minibar code is rejected.
            _miniBarCodes.Clear();
            var xDoc = new XmlDocument();
            bool locked = false;
            try
            {
                // The mutex is shared with other users of the configuration file. This waits at
                // most 2000 ms for it, and reads the file without it after that.
                locked = _fileLockMutex.WaitOne(2000, false);
                // FileShare.ReadWrite lets other holders of the file keep it open while it is read
                // here.
                using (var fs = File.Open(Path.Combine(Utilities.AppDataPath, Utilities.ConfFile), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    xDoc.Load(fs);

                // Each child of appSettings/minibarItems with an id attribute becomes an entry; a
                // child with id=" 12 " and name="Water" gives the key "12" mapped to "Water".
                var node = xDoc.SelectSingleNode("appSettings/minibarItems");
                if (node != null)
                {
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if (n.Attributes.Count > 0 && n.Attributes["id"] != null)
                        {
                            // A repeated id overwrites the earlier entry; a missing name attribute
                            // stores an empty string.
                            _miniBarCodes[n.Attributes["id"].Value.Trim()] =
                                n.Attributes["name"] != null ? n.Attributes["name"].Value.Trim() : string.Empty;
                            Log.Info(String.Format("minibar codes: {0}{1}", n.Attributes["id"].Value.Trim(),
                                _miniBarCodes[n.Attributes["id"].Value.Trim()]));
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("An exception occurred while reading the minibar codes");
                Log.Exception(e);
            }
            finally
            {
                // Released only when acquired, because releasing a mutex this thread does not own
                // throws.
                if (locked)
                    _fileLockMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes the http response header to the client
        /// </summary>
        /// <param name="sHttpVersion"></param>
        /// <param name="sMIMEHeader"></param>
        /// <param name="iTotBytes"></param>
        /// <param name="sStatusCode"></param>
        /// <param name="mySocket"></param>
        public void SendHeader(string sHttpVersion, string sMIMEHeader, int iTotBytes, string sStatusCode, ref Socket mySocket)
        {
            // The status line is the version followed by a status that carries its own leading
            // space, so "HTTP/1.1" and " 200 OK" give "HTTP/1.1 200 OK".
            String sBuffer = "";

            // Callers pass "" for error pages and ".asp; text/html" for normal answers.
            if (sMIMEHeader.Length == 0)
            {
                sMIMEHeader = "text/html"; // Default Mime Type is text/html
            }

            sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n";
            sBuffer = sBuffer + "Server: cx1193719-b\r\n";
            sBuffer = sBuffer + "Content-Type: " + sMIMEHeader + "\r\n";
            sBuffer += "Expires: Mon, 26 Jul 1997 05:00:00 GMT\r\n";
            sBuffer += "Cache-Control: no-cache, must-revalidate\r\n";
            sBuffer += "Connection: close\r\n";
            sBuffer += "Pragma: no-cache\r\n";
            sBuffer += "Accept-Ranges: bytes\r\n";
            // Callers pass string lengths; with ASCII encoding each character is one byte, so the
            // length matches the bytes sent.
            sBuffer = sBuffer + "Content-Length: " + iTotBytes + "\r\n\r\n";

            Byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);
            SendToBrowser(bSendData, ref mySocket);
            Log.Debug("Total Bytes sent to browser: " + iTotBytes);
        }

        /// <summary>
        /// Sends a string to the http client
        /// </summary>
        /// <param name="sData">the string content</param>
        /// <param name="mySocket">the http client</param>
        public void SendToBrowser(String sData, ref Socket mySocket)
        {
            // ASCII encoding turns any non-ASCII character into "?", one byte per character.
            SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
        }

        /// <summary>
        /// Sends an array of bytes to the http client
        /// </summary>
        /// <param name="bSendData">the http array of bytes</param>
        /// <param name="mySocket">the http client</param>
        public void SendToBrowser(Byte[] bSendData, ref Socket mySocket)
        {
            int numBytes;
            try
            {
                // A socket that is no longer connected gets nothing; only the drop is logged.
                if (mySocket.Connected)
                {
                    if ((numBytes = mySocket.Send(bSendData, bSendData.Length, 0)) == -1)
                    {
                        Log.Error("Socket Error cannot Send Packet");
                    }
                    else
                    {
                        Log.Debug("No. of bytes send " + numBytes);
                    }
                }
                else
                {
                    Log.Error("Connection Dropped....");
                }
            }
            catch (Exception e)
            {
                // Send errors are logged and not rethrown, so the handler goes on to close the
                // socket.
                Log.Error("An exception occurred while sending data to the http client");
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Listens and accepts connections and hands the clients over for later processing in a queue work item from the threadpool
        /// </summary>
        public void StartListen()
        {
            try
            {
                // The loop ends only when AcceptSocket throws, for example after Disconnect stops
                // the listener.
                while (true)
                {
                    Socket clientSocket = myListener.AcceptSocket();
                    // The connection is already accepted here; the wait delays only its handling.
                    _pause.WaitOne();
                    Log.Info("Socket Type " + clientSocket.SocketType);

                    if (clientSocket.Connected)
                    {
                        // Requests run concurrently on pool threads, which is why shared state is
                        // read under the reader lock.
                        ThreadPool.QueueUserWorkItem(HandleConnection, clientSocket);
                    }
                }
            }
            catch (Exception e)
            {
                // Accept failing after Stop and the abort from Disconnect mean a normal shutdown
                // and are not logged.
                if ((e is SocketException && e.TargetSite.Name.Equals("Accept")) || e is ThreadAbortException)
                    return;

                Log.Error("An exception occurred while closing the web server:");
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Reads the http request from the client, processes the dial code and sends the answer
        /// </summary>
        /// <param name="param">The client socket</param>
        private void HandleConnection(object param)
        {
            int iStartPos;
            String httpRequest;
            string requestFileName;
            String body = "";

            try
            {
                Socket clientSocket = param as Socket;

                Log.Info(String.Format("\nClient Connected!!\n==================\nCLient IP {0} and port {1}\n",
                    clientSocket.RemoteEndPoint, _port));


                // Only one Receive of up to 1024 bytes is read, so the request line must arrive in
                // it; unused bytes decode as NUL characters.
                Byte[] bReceive = new Byte[1024];
                clientSocket.Receive(bReceive, bReceive.Length, 0);
                String sBuffer = Encoding.ASCII.GetString(bReceive);


                // Anything other than GET is closed without a response.
                if (sBuffer.Substring(0, 3) != "GET")
                {
                    Log.Error("Only Get Method is supported..");
                    clientSocket.Close();
                    return;
                }

                // For "GET /x?dr=1&from=101&to=55*12*3 HTTP/1.1" the version is "HTTP/1.1", the
                // request is everything before the space ahead of it, the file part follows the
                // last "/" and the query follows the last "?".
                iStartPos = sBuffer.IndexOf("HTTP", 1);

                string httpVersion = sBuffer.Substring(iStartPos, 8);
                httpRequest = sBuffer.Substring(0, iStartPos - 1);
                httpRequest = httpRequest.Replace("\\", "/");

                iStartPos = httpRequest.LastIndexOf("/") + 1;

                requestFileName = httpRequest.Substring(iStartPos);
                iStartPos = requestFileName.LastIndexOf("?") + 1;

                string queryString = requestFileName.Substring(iStartPos);
                // A pair without a value is dropped, and only the part before a second "=" is
                // kept. A repeated key makes Dictionary.Add throw; the outer catch closes the
                // socket with no reply.
                var parameterList = queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                var queryParams = new Dictionary<string, string>();

                foreach (var parameter in parameterList)
                {
                    var keyValuePair = parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValuePair.Length > 1)
                        queryParams.Add(keyValuePair[0], keyValuePair[1]);
                }

                // dr must be present but its value is never read; from and to are used below.
                if (queryParams.Keys.Count == 0 || !queryParams.ContainsKey("dr") || !queryParams.ContainsKey("from") || !queryParams.ContainsKey("to"))
                {
                    string sErrorMessage = "<H2>404 Error! File Does Not Exists...</H2>";
                    SendHeader(httpVersion, "", sErrorMessage.Length, " 404 Not Found", ref clientSocket);
                    SendToBrowser(sErrorMessage, ref clientSocket);
                    Log.Error("Invalid http request");
                }
                else
                {
                    // The VXML template comes from an embedded resource; accept and reject answers
                    // replace %%filepath%% in it, while wake-up answers replace the body entirely.
                    Stream file = Assembly.GetExecutingAssembly().GetManifestResourceStream("syleZa.VxmlContentForWebServer.vxml");
                    using(StreamReader sr = new StreamReader(file))
                    body = sr.ReadToEnd();

                    //the dial code
                    string dialString = queryParams["to"];

                    string dCode = string.Empty;

                    // A string without the prefix leaves dCode empty and ends up rejected. An
                    // empty prefix matches every string, so the whole value is used.
                    if (dialString.StartsWith(DialCode))
                        dCode = dialString.Substring(DialCode.Length);

                    bool isMinicode = false;
                    bool isCode = false;
                    // With prefix "55", "55*12*3" gives "*12*3", split into "12" and "3". The
                    // count must be even and non-zero, so "*12" fails. Direction 0 checks "12"
                    // against the codes, direction 1 checks "3".
                    if (dCode.StartsWith("*"))
                    {
                        var tokens = dCode.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length > 0 && (tokens.Length % 2) == 0) // the number of tokens must be even, because tokens is the list of actual minibars + no of items
                        {
                            isMinicode = true;
                            try
                            {
                                _rwl.AcquireReaderLock(RWLTimeOut);
                                try
                                {
                                    // Starting at the direction index and stepping by two checks
                                    // one token from each pair.
                                    for (int i = MiniBarDirection; i < tokens.Length; i += 2)
                                    {
                                        if (!_miniBarCodes.ContainsKey(tokens[i]))
                                        {
                                            isMinicode = false;
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    _rwl.ReleaseReaderLock();
                                }
                            }
                            catch (ApplicationException ex)
                            {
                                // A lock timeout rejects the minibar reading, so the string can
                                // still match a maid code below.
                                isMinicode = false;
                                Log.Error("minibar exception");
                                Log.Exception(ex);
                            }
                        }
                    }
                    else
                    {
                        // Without a leading star, exactly ten characters marks a wake-up code; any
                        // other length can only match a maid code.
                        isCode = dCode.Length == 10; //must have 10 digits
                    }

                    Log.Info(string.Format("req code: {0}", dCode));

                    // With several handlers only the last one's result is returned; no handler or
                    // a false result leads to the 500 answer.
                    if (isCode && WakeUpCallEvent != null && WakeUpCallEvent.Invoke(dCode, queryParams["from"]))
                    {
                        var info = @"Wake up call successfully registered from phone for ext='" + queryParams["from"] + "': " + dCode;
                        Log.Info(info);
                        body = "<h1>" + info + "</h1>";
                        SendHeader(httpVersion, ".asp; text/html", body.Length, " 200 OK", ref clientSocket);
                        SendToBrowser(body, ref clientSocket);
                    }
                    else if (isCode)
                    {
                        var info = "<H2>500 Error! Wake up call could not be registered from phone</H2>";
                        SendHeader(httpVersion, "", info.Length, " 500 Internal Server Error", ref clientSocket);
                        SendToBrowser(info, ref clientSocket);
                    }
                    else if (isMinicode || _maidCodes.Contains(dCode))
                    {
                        Log.Info("Dial Code accepted: " + dCode);
                        body = body.Replace("%%filepath%%", SuccessMedia);
                        // The IVR gets its answer before any event runs, so a slow handler does
                        // not delay the reply.
                        SendHeader(httpVersion, ".asp; text/html", body.Length, " 200 OK", ref clientSocket);
                        SendToBrowser(body, ref clientSocket);

                        if (isMinicode && MiniBarCodeEvent != null)
                            MiniBarCodeEvent(dCode, queryParams["from"]);
                        else if (MaidCodeEvent != null)
                        {
                            //store the maid status for the current extension
                            try
                            {
                                // ROOMSTAT is stored only when "from" matches a dictionary key;
                                // the property is created on first use and saved each time.
                                if (_extDict.ContainsKey(queryParams["from"]))
                                {
                                    //inserting maid status
                                    Extension ext = _extDict[queryParams["from"]];
                                    DNProperty status = ext.GetPropertyByName("ROOMSTAT");
                                    if (status == null)
                                    {
                                        status = ext.CreateProperty();
                                        status.Name = "ROOMSTAT";
                                        status.Type = PropertyType.String;
                                        status.Description = "Represents the room status for the corresponding room of the current extension";
                                    }
                                    status.Value = dCode;
                                    status.Save();
                                }
                            }
                            catch (Exception e)
                            {
                                // A save failure is logged only; the maid event below is still
                                // raised.
                                Log.Error("An error occurred while saving the made status for extension: " + queryParams["from"]);
                                Log.Exception(e);
                            }

                            MaidCodeEvent(dCode, queryParams["from"]);
                        }
                    }
                    else
                    {
                        Log.Info("Dial Code rejected: " + dCode);
                        // Rejected codes still get 200, so the IVR plays the failure media rather
                        // than failing the call.
                        body = body.Replace("%%filepath%%", FailedMedia);
                        SendHeader(httpVersion, ".asp; text/html", body.Length, " 200 OK", ref clientSocket);
                        SendToBrowser(body, ref clientSocket);
                    }
                }
                // The socket closes after each answer, matching the Connection: close header.
                clientSocket.Close();
            }
            catch (Exception e)
            {
                Log.Error("An error occurred while handling the an http connection");
                Log.Exception(e);
                (param as Socket).Close();
            }
        }

        /// <summary>
        /// Disconnects the web server from listening for connections and disposes the listener
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Stop makes the blocked AcceptSocket throw, which ends the listen loop; the
                // thread gets one second to finish before it is aborted.
                if (_listenerTh != null && _listenerTh.IsAlive)
                {
                    if (myListener != null)
                        myListener.Stop();
                    _listenerTh.Join(1000);

                    if (_listenerTh.IsAlive)
                        _listenerTh.Abort();

                    // The codes are cleared only when the thread was alive; the dictionary is the
                    // instance callers received from Start.
                    _miniBarCodes.Clear();
                }
            }
            catch (Exception e)
            {
                Log.Error("An exception occurred while disconnecting the web server");
                Log.Exception(e);
            }

            // Cleared in every case, so IsRunning reports false and Start can bind a new listener.
            myListener = null;
        }
    }
}
