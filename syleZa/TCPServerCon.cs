/*
 * Listens for a single PMS client on a TCP port and exchanges framed text commands with it.
 * Initialize binds the socket and starts two background threads. The accept loop filters callers
 * by the configured IP and hands each new connection to a fresh receive thread; the sender loop
 * drains the outgoing queue. The receive thread parses STX/ETX frames into MPmsObj instances for
 * the shared queue and answers ENQ with ACK. When it reads an ACK or NACK, it sets flags and an
 * event that the sender thread waits on during its ENQ handshake. All threads block on the same
 * pause event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using LoggerNet;
using TCX.Configuration;
using System.Threading;
using System.Collections;

namespace syleZa
{
    class TCPServerCon : ITCPConn
    {
        /// <summary>
        /// Milliseconds to wait for the shared queue semaphore before enqueuing without it.
        /// </summary>
        private static int MaxSemWaitTime = 5000;

        /// <summary>
        /// Timeouts in milliseconds: this one for each wait for an ACK or NACK, then the gap after
        /// each sent message, the idle poll when nothing is queued, and the poll while no client is
        /// connected.
        /// </summary>
        private static int WaitForAcknoldgeTimeout = 3000;
        private static int TimeBetOp = 100;
        private static int CheckSentMessTimeout = 1000;
        private static int CheckForConnTimeout = 10000;

        private int _port;
        private Socket _clientSocket;

        /// <summary>
        /// The receive thread writes these flags when the client answers, and the sender thread
        /// reads them. They are volatile so the sender sees the new values.
        /// </summary>
        private volatile bool _ackReceived;
        private volatile bool _nakReceived;
        /// <summary>
        /// The receive thread sets this briefly after recording an ACK or NACK, waking the sender
        /// that is waiting for an answer.
        /// </summary>
        private ManualResetEvent _waitForAcknoledge = new ManualResetEvent(false);
        private Socket _serverSocket;
        private NetworkStream _networkStream;
        private Thread _receiverTh;
        private Thread _accConnTh;
        /// <summary>
        /// Guards _sendItMess between callers of SendData and the sender thread.
        /// </summary>
        private Semaphore _sendSemaphor = new Semaphore(1, 1);
        private Thread _senderTh;
        private Queue _sendItMess;
        private Queue _messQueue;
        private Semaphore _messQueueSem;
        /// <summary>
        /// True from the time a connection is accepted until the sender thread finds no connected
        /// socket. While it is false, the accept loop logs that the PMS is not connected.
        /// </summary>
        private bool _pmsCon;
        /// <summary>
        /// The only remote address allowed to connect; IPAddress.Any accepts every address.
        /// </summary>
        private IPAddress _acceptedIp;
        /// <summary>
        /// Guards _acceptedIp, which SetConfIP writes and the accept thread reads.
        /// </summary>
        private object lockObject;

        public TCPServerCon(int port, Queue messQueue, Semaphore queueSem)
        {
            lockObject = new object();
            _port = port;
            _messQueueSem = queueSem;
            _messQueue = messQueue;
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _sendItMess = new Queue();
            _pmsCon = false;
        }

        #region Public Methods

        /// <summary>
        /// Must be called once before use. It reads the allowed client IP from the tCXPMSIP
        /// parameter and binds to all local addresses on _port with a backlog of one. It then
        /// starts the accept and sender threads with the pause event. Binding fails if the port is
        /// in use, and the exception reaches the caller.
        /// </summary>
        public void Initialize(ManualResetEvent pause)
        {
            try
            {
                //read ip from parameters
                Parameter parameterByName = PhoneSystem.Root.GetParameterByName(ParameterDefinitions.tCXPMSIP.Name);
                // Default when the parameter is missing; SetConfIP replaces it only with a
                // parseable address.
                _acceptedIp = IPAddress.Any;
                if (parameterByName != null)
                {
                    SetConfIP(parameterByName.Value);
                }
                //bind
                _serverSocket.Bind(new IPEndPoint(System.Net.IPAddress.Any, _port));
                //listen
                _serverSocket.Listen(1);

                //start waiting thread
                _accConnTh = new Thread(new ParameterizedThreadStart(AcceptConnection));
                _accConnTh.IsBackground = true;
                _accConnTh.Start(pause);

                //Start sending thread
                _senderTh = new Thread(new ParameterizedThreadStart(SendData_DoWork));
                _senderTh.IsBackground = true;
                _senderTh.Start(pause);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the accepted client address. The new value applies to connections accepted
        /// afterwards, not to the current one. Text equal to the current address is ignored, and
        /// text that is not an IP address resets the filter to accept any address.
        /// </summary>
        public void SetConfIP(string str)
        {
            try
            {
                if (_acceptedIp != null && _acceptedIp.ToString() == str)
                    return;
                lock (lockObject)
                {
                    // TryParse stores null on failure before the value is reset to Any. The lock
                    // keeps the accept thread from reading that intermediate null.
                    if (!IPAddress.TryParse(str, out _acceptedIp))
                        _acceptedIp = IPAddress.Any;
                }
            }
            catch (Exception e)
            {
                Log.Error("An error appeared while parsing the conf IP:");
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Runs on its own thread for the lifetime of the object. Each Accept blocks until a caller
        /// arrives, and a caller from an address other than the configured one is closed at once.
        /// An accepted connection replaces the current one, so only one client is served at a time.
        /// </summary>
        private void AcceptConnection(object obj)
        {
            ManualResetEvent pause = obj as ManualResetEvent;
            try
            {
                while (true)
                {
                    if (!_pmsCon)
                        Log.Info("PMS not connected on port: "+_port);
                    //accept connection
                    Socket clientSocket = _serverSocket.Accept();
                    IPAddress acceptedIp;
                    lock (lockObject)
                    {
                        acceptedIp = _acceptedIp;
                    }
                    if (!acceptedIp.Equals(IPAddress.Any))
                    {
                        if (!((IPEndPoint)clientSocket.RemoteEndPoint).Address.Equals(acceptedIp))
                        {//close the connection
                            Log.Error(string.Format("This IP is not accepted {0}. The only accepted client IP is {1}", ((IPEndPoint)clientSocket.RemoteEndPoint).Address.ToString(), acceptedIp.ToString()));
                            clientSocket.Shutdown(SocketShutdown.Both);
                            clientSocket.Close();
                            continue;
                        }
                    }
                    _pmsCon = true;
                    Log.Info("PMS connected on port: " + _port);
                    // The new connection waits here until the pause event is set, before any
                    // reading starts.
                    pause.WaitOne();
                    if (_receiverTh != null)
                    {//close the previous connection and wait until its receiver has ended
                        if (_clientSocket.Connected)
                            _clientSocket.Shutdown(SocketShutdown.Both);
                        _clientSocket.Close();
                        // Join is needed because the old receiver still reads _clientSocket and
                        // _networkStream, which are replaced next.
                        _receiverTh.Join();
                    }
                    _clientSocket = clientSocket;
                    _networkStream = new NetworkStream(_clientSocket);

                    //setup receiver
                    _receiverTh = new Thread(new ParameterizedThreadStart(StartReceive));
                    _receiverTh.IsBackground = true;
                    _receiverTh.Start(obj);
                }
            }
            catch (Exception ex)
            {
                // Closing _serverSocket in Disconnect makes the blocked Accept throw; that ends
                // the loop without logging, as does an abort.
                if (ex is SocketException && ex.TargetSite.Name.Equals("Accept") //the server closed the socket
                    || ex is ThreadAbortException)
                    return;
                Log.Error("An exception occurred while closing the tcp server:");
                Log.Exception(ex);

            }
        }

        /// <summary>
        /// Reads frames from the current client until a read fails or the socket is no longer
        /// connected, then closes the socket and ends. Ending lets a pending Join in
        /// AcceptConnection return. A new thread is started for each accepted connection.
        /// </summary>
        private void StartReceive(object obj)
        {//wait for connection

            ManualResetEvent pause = obj as ManualResetEvent;
            try
            {
                while (true)
                {
                    //wait for pause
                    pause.WaitOne();
                    if ((_clientSocket.Connected && !ReadMPMSData()) || !_clientSocket.Connected) //connection closed by the client
                    {
                        _clientSocket.Close();
                        Log.Debug("PMS closed connection on port: "+_port);
                        return;
                    }
                    else if (_clientSocket.Connected)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                Log.Info("Connection thread was terminated");
            }
            Log.Info("PMS closed connection");
        }

        /// <summary>
        /// Handles one unit from the stream. Single control bytes are handled directly: ENQ gets an
        /// immediate ACK, ACK and NACK are passed to the sender thread, and any other byte outside
        /// a frame is skipped. After STX come a three-character function code and fixed-width
        /// fields for that code. The resulting object is queued only if the frame ends with ETX and
        /// its status field was valid. Returns false when the stream ends or an exception occurs,
        /// which ends the receive thread.
        /// </summary>
        private bool ReadMPMSData()
        {
            int data;
            string str = string.Empty;
            bool nakSent = false;
            try
            {
                data = _networkStream.ReadByte();
                if (data == -1)
                    return false;
                if (data == Utilities.ENQ)
                {//enquiry
                    _clientSocket.Send(new byte[] { Utilities.ACK });
                    return true;
                }
                else if (data == Utilities.ACK || data == Utilities.NACK)
                {//acknoledge nack
                    _ackReceived = data == Utilities.ACK;
                    _nakReceived = !_ackReceived;


                    // The sleep keeps the event set long enough for the waiting sender to wake;
                    // Reset then makes it block again for the next wait.
                    _waitForAcknoledge.Set();
                    //wait to giv the thread the time to read the acknoled var
                    Thread.Sleep(50);
                    _waitForAcknoledge.Reset();


                    return true;
                }
                else if (data != Utilities.StxValue)
                {
                    return true;
                }
                if (!ReadBytes(3, ref str))//read function name and check the end of message
                    return false;
                MPmsObj mObj = null;
                Log.Debug(str + " message received");
                switch (str)
                {
                    case "CHK":
                        if (!ReadBytes(2, ref str))//in/out
                            return false;
                        // The 2-character status field must trim to "1" (check in) or "0" (check
                        // out). Anything else marks the frame for a NACK and keeps it out of the
                        // queue.
                        nakSent = !str.Trim().Equals("1") && !str.Trim().Equals("0");

                        bool checkIn = str.Trim().Equals("1");
                        if (!ReadBytes(5, ref str))//extension nr
                            return false;
                        mObj = new MPmsObj(checkIn ? FctType.CheckIn : FctType.CheckOut, str.Trim());
                        break;
                    case "DND":
                        if (!ReadBytes(2, ref str))//on/off
                            return false;
                        // Same validation as for CHK. The trimmed state is stored as it is, so
                        // consumers see "1" or "0".
                        nakSent = !str.Trim().Equals("1") && !str.Trim().Equals("0");

                        string dndState = str.Trim();
                        if (!ReadBytes(5, ref str))//extension nr
                            return false;
                        mObj = new MPmsObj(FctType.DND, str.Trim());
                        mObj.Variables.Add(MPmsObj.DNDstate, dndState);
                        break;
                    // The function code includes a trailing space to fill three characters.
                    case "MW ":
                        if (!ReadBytes(2, ref str))//on/off
                            return false;
                        nakSent = !str.Trim().Equals("1") && !str.Trim().Equals("0");

                        mObj = new MPmsObj(FctType.MessWaiting, string.Empty);
                        mObj.Variables.Add(MPmsObj.MessWaitStat, str.Trim());
                        if (!ReadBytes(5, ref str))//extension nr
                            return false;
                        mObj.ExtNo = str.Trim();
                        break;
                    case "NAM":
                        // One digit selects the name function: 4 is a change, 3 is a clear, and
                        // any other value sets a name.
                        int fct = _networkStream.ReadByte();

                        if (fct == -1)
                            return false;

                        fct = Utilities.StringToInt(((char)fct).ToString());
                        // A 22-character name field in the form "last,first". For "SMITH,JOHN"
                        // padded with spaces, LNAME becomes "SMITH" and FNAME becomes "JOHN".
                        // Without a comma, the whole trimmed field is the last name.
                        if (ReadBytes(22, ref str))
                        {
                            mObj = new MPmsObj(fct == 4 ? FctType.ChangeName : FctType.SetName, string.Empty);
                            if (str.Contains(","))
                            {
                                string[] names = str.Split(new char[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
                                mObj.Variables.Add(MPmsObj.LNameVar, names[0].Trim());
                                if (names.Length > 1)
                                    mObj.Variables.Add(MPmsObj.FNameVar, names[1].Trim());
                            }
                            else
                                mObj.Variables.Add(MPmsObj.LNameVar, str.Trim());
                            if (!ReadBytes(5, ref str))//extension nr
                                return false;

                            mObj.ExtNo = str.Trim();
                            if (fct == 4) //change
                            {
                                // A change carries a second 5-character extension, the
                                // destination, which is stored as TOEXT.
                                if (!ReadBytes(5, ref str))
                                    return false;
                                mObj.Variables.Add(MPmsObj.TOExtVar, str.Trim());
                            }
                            else if (fct == 3) //clear
                            {
                                // A clear reads all its fields but queues nothing; the frame is
                                // still acknowledged.
                                mObj = null;
                                Log.Trace("Ignore delete name function");
                            }
                        }
                        else
                            return false;
                        break;
                    case "WKP":
                        // A 4-character wake-up time, stored trimmed as given.
                        if (!ReadBytes(4, ref str))
                            return false;
                        mObj = new MPmsObj(FctType.WakeUp, string.Empty);
                        mObj.Variables.Add(MPmsObj.TimeVar, str.Trim());
                        if (!ReadBytes(5, ref str))//extension nr
                            return false;
                        mObj.ExtNo = str.Trim();
                        break;
                    case "RST":
                        if (!ReadBytes(2, ref str))
                            return false;
                        mObj = new MPmsObj(FctType.CallRestr, string.Empty);
                        mObj.Variables.Add(MPmsObj.RestrStatVar, str.Trim());
                        if (!ReadBytes(5, ref str))
                            return false;
                        mObj.ExtNo = str.Trim();
                        break;
                    case "ARE":
                    case "GRS":
                    case "END":
                    case "RQI":
                        // These codes are read past so the frame stays aligned, but nothing is
                        // queued; the client still gets an ACK.
                        if (!ReadBytes(7, ref str))
                            return false;
                        break;
                    // An unknown code reads no fields, so the ETX check below fails and the rest
                    // of the frame is skipped up to ETX.
                    default:
                        break;
                }

                //Read <ETX> byte
                data = _networkStream.ReadByte();
                if (data == -1)
                    return false;
                if (data == Utilities.EtxValue)
                {
                    if (mObj != null && !nakSent)
                    {
                        try
                        {
                            if (_messQueueSem.WaitOne(MaxSemWaitTime, false))
                            {
                                _messQueue.Enqueue(mObj);
                                _messQueueSem.Release();
                            }
                            else
                                _messQueue.Enqueue(mObj);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Error when releasing the semaphore");
                            Log.Exception(ex);
                        }
                    }
                }
                else
                {//check last characters
                    int count = 0;
                    do
                    {
                        count++;

                        if (count > 30)
                            Thread.Sleep(100);

                        data = _networkStream.ReadByte();
                        if (data == -1)
                            break;
                    }
                    while (data != Utilities.EtxValue);

                    if (data == -1)
                        return false;
                }
                // The reply covers the whole frame: NACK only for an invalid status field, ACK
                // otherwise, including ignored and malformed frames.
                if (nakSent)
                    _clientSocket.Send(new byte[] { Utilities.NACK });
                else
                    _clientSocket.Send(new byte[] { Utilities.ACK });
            }
            catch (Exception ex)
            {// Socket exception occured
                // Any other exception closes the connection; the receive thread then ends, and a
                // new client must connect.
                if (ex is ThreadAbortException)
                    return false;
                Log.Error("An exception occurred when reading the mPMS message:");
                Log.Exception(ex);
                if (_clientSocket.Connected)
                {
                    _clientSocket.Shutdown(SocketShutdown.Both);
                    _clientSocket.Close();
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Reads exactly length bytes, looping because Read can return fewer than requested, and
        /// decodes them as UTF-8. Returns false when the stream ends first.
        /// </summary>
        private bool ReadBytes(int length, ref string value)
        {
            byte[] data = new byte[length];

            for (int read = 0, n; read < data.Length; read += n)
                if ((n = _networkStream.Read(data, read, data.Length - read)) == 0)
                    return false;

            value = Encoding.UTF8.GetString(data);
            return true;
        }

        public bool Connected
        {
            get { return _clientSocket != null && _clientSocket.Connected; }
        }

        /// <summary>
        /// Queues obj for the sender thread and returns without waiting for delivery. The queue
        /// holds at most 200 items, so adding the 201st drops the oldest. Items stay queued while
        /// no client is connected and are later sent as the UTF-8 bytes of ToString().
        /// </summary>
        public void SendData(object obj)
        {
            try
            {
                _sendSemaphor.WaitOne();
                _sendItMess.Enqueue(obj);
                if (_sendItMess.Count > 200) //take care of this queue so it doesn't exceed limits
                    _sendItMess.Dequeue(); 
                _sendSemaphor.Release();
            }
            catch (Exception e)
            {
                _sendSemaphor.Release();
                Log.Error("An error occurred while sending data");
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Sender thread loop, handling one message per pass with an enquiry handshake. It sends
        /// ENQ and waits up to 3 s for an answer, at most 20 times (about a minute). After a NACK
        /// or 20 unanswered tries, it keeps sending ENQ every 3 s until an ACK arrives or the
        /// client is gone. It then sends the message and waits for ACK or NACK, retrying up to 4
        /// times with a fresh ENQ before each resend. The message has already been dequeued, so a
        /// message the client never acknowledges is not kept.
        /// </summary>
        private void SendData_DoWork(object arg)
        {

            ManualResetEvent pause = arg as ManualResetEvent;
            while (true)
            {

                try
                {
                    pause.WaitOne();
                    if (_clientSocket != null && _clientSocket.Connected)
                    {
                        if (_sendItMess.Count > 0)
                        {
                            byte[] data = null;
                            try
                            {
                                _sendSemaphor.WaitOne();
                                data = Encoding.UTF8.GetBytes(_sendItMess.Dequeue().ToString());
                                _sendSemaphor.Release();
                            }
                            catch (Exception e)
                            {
                                _sendSemaphor.Release();
                                Log.Error("An error occurred while obtaining the data queue");
                                Log.Exception(e);
                                if (data == null)
                                    data = new byte[0];
                            }

                            // The flags are cleared before the handshake so an answer from an
                            // earlier exchange is not taken as an answer to this one.
                            _ackReceived = _nakReceived = false;
                            int count = 0;
                            do
                            {
                                _clientSocket.Send(new byte[] { Utilities.ENQ });//send enquiry

                                _waitForAcknoledge.WaitOne(WaitForAcknoldgeTimeout, false);

                                count++;
                            }
                            while (!_ackReceived && !_nakReceived && count != 20);
                            // Reset so an event still set from the last answer cannot satisfy the
                            // next wait.
                            _waitForAcknoledge.Reset();

                            if (_nakReceived || count == 20)
                            {//retransmit the enquiry
                                _nakReceived = false;
                                do
                                {
                                    _clientSocket.Send(new byte[] { Utilities.ENQ });//send enquiry

                                    _waitForAcknoledge.WaitOne(WaitForAcknoldgeTimeout, false);

                                }
                                while (!_ackReceived && _clientSocket != null && _clientSocket.Connected);
                            }
                            //send the message
                            if (_clientSocket != null && _clientSocket.Connected)
                            {
                                count = 0;
                                _ackReceived = _nakReceived = false;
                                _clientSocket.Send(data);
                                _waitForAcknoledge.WaitOne(WaitForAcknoldgeTimeout, false);
                                while (!_ackReceived && !_nakReceived && count != 4)
                                {
                                    _clientSocket.Send(new byte[] { Utilities.ENQ });
                                    _waitForAcknoledge.WaitOne(WaitForAcknoldgeTimeout, false);
                                    // Clearing the flags after the ENQ wait keeps the ACK to the
                                    // enquiry from counting as the ACK to the message. A NACK to
                                    // the message ends the loop without a resend.
                                    _ackReceived = false;
                                    _nakReceived = false;
                                    _clientSocket.Send(data);
                                    _waitForAcknoledge.WaitOne(WaitForAcknoldgeTimeout, false);
                                    count++;
                                }
                                Thread.Sleep(TimeBetOp);
                            }
                        }
                        else
                            Thread.Sleep(CheckSentMessTimeout);
                    }
                    else
                    {
                        // Marks the client as gone so the accept loop logs it; this branch runs
                        // every 10 s while no client is connected.
                        if (_pmsCon)
                            _pmsCon = false;
                        Thread.Sleep(CheckForConnTimeout);
                    }
                }
                catch (Exception e)
                {
                    if (e is ThreadAbortException)
                        break;
                    Log.Error("Error when sending data");
                    Log.Exception(e);
                }
            }
        }

        /// <summary>
        /// Closes the listening socket first so the blocked Accept throws and the accept thread
        /// ends by itself; it waits up to 1 s for that before aborting the thread. It then aborts
        /// the receive and sender threads and closes the sockets, the event and the semaphore, so
        /// the object cannot be used again afterwards.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (_accConnTh != null && _accConnTh.IsAlive)
                {
                    _serverSocket.Close();

                    _accConnTh.Join(1000);
                    if (_accConnTh.IsAlive)
                        _accConnTh.Abort();
                }
                if (_receiverTh != null && _receiverTh.IsAlive)
                    _receiverTh.Abort();

                if (_senderTh != null && _senderTh.IsAlive)
                    _senderTh.Abort();

                if (_serverSocket != null && _serverSocket.Connected)
                {
                    _serverSocket.Shutdown(SocketShutdown.Both);
                    _serverSocket.Close();
                }
                else if (_serverSocket != null)
                    _serverSocket.Close();
                if (_clientSocket != null && _clientSocket.Connected)
                {
                    _clientSocket.Close();
                }
                _waitForAcknoledge.Close();
                _sendSemaphor.Close();
            }
            catch (Exception e)
            {
                Log.Error("Error when disconnecting the server");
                Log.Exception(e);
                return false;
            }
            return true;
        }

        #endregion

    }
}
