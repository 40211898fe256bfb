/*
 * Keeps a TCP client connection to a PMS server and turns its byte stream into queued messages.
 * Initialize starts a background thread that reconnects whenever the socket drops and otherwise
 * reads one frame at a time through the parser chosen at construction. One parser builds UHLLObj
 * instances and checks an XOR checksum; the other (ReadFidelioMess) yields the text between STX
 * and ETX. Accepted messages go into the queue shared with the caller, guarded by the shared
 * semaphore. Outgoing data is written on worker threads, one write at a time, and Disconnect
 * aborts the receiver and closes the socket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using LoggerNet;
using System.IO;
using System.Collections;

namespace syleZa
{
    class TCPClientConn : ITCPConn
    {
        /// <summary>
        /// Milliseconds to wait for the shared queue semaphore. After this the message is enqueued
        /// anyway, without holding the semaphore.
        /// </summary>
        private static int MaxSemWaitTime=5000;
        private delegate bool ReadDataDelegate();
        private string _serverIP;
        private int _port;
        private Socket _clientSocket;
        private NetworkStream _networkStream;
        /// <summary>
        /// Background thread running StartReceive; it performs all reads and runs the reconnect
        /// loop.
        /// </summary>
        private Thread _receiverTh;
        /// <summary>
        /// Set after the first failed connect attempt so "Server not connected" is logged once per
        /// outage. A successful connect clears it.
        /// </summary>
        private bool _pmsNotConDisplayed;
        /// <summary>
        /// Serializes socket writes from the separate BackgroundWorker threads that SendData
        /// starts, so two messages never interleave on the wire.
        /// </summary>
        private System.Threading.Semaphore semaphor = new System.Threading.Semaphore(1, 1);
        private ReadDataDelegate ReadData;
        private SuppProtocols _currProtocol;
        private Queue _recMessQueue;
        private Semaphore _messQueueSem;
        public TCPClientConn(string ip, int port, Queue recMessQueue, SuppProtocols currProtocol, Semaphore queueSem)
        {
            _serverIP = ip;
            _port = port;
            _recMessQueue = recMessQueue;
            _messQueueSem = queueSem;
            _currProtocol = currProtocol;
            // The parser is fixed for the lifetime of the object: LodgicLink uses ReadUhllObj, and
            // every other protocol uses ReadFidelioMess.
            ReadData = _currProtocol == SuppProtocols.LodgicLink ? new ReadDataDelegate(ReadUhllObj) : new ReadDataDelegate(ReadFidelioMess);

            // Created unconnected so Connected returns false until the receive thread replaces it
            // with a socket it has connected.
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _pmsNotConDisplayed = false;
        }

        ~TCPClientConn()
        {
            Disconnect();
        }

        /// <summary>
        /// The pause event is passed to the receiver thread, which blocks before each read and each
        /// connect attempt while the event is reset. As a background thread it does not keep the
        /// process alive.
        /// </summary>
        public void Initialize(ManualResetEvent pause)
        {
            try
            {
                _receiverTh = new Thread(new ParameterizedThreadStart(StartReceive));
                _receiverTh.IsBackground = true;
                _receiverTh.Start(pause);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool Connected
        {
            get { return _clientSocket.Connected; }
        }


        private void StartReceive(object obj)
        {
            ManualResetEvent pause = obj as ManualResetEvent;
            try
            {
                while (true)
                {
                    pause.WaitOne();
                    if (_clientSocket.Connected)
                    {
                        // A false result means the frame could not be completed or the server
                        // ended the session. The socket is closed so the next pass takes the
                        // reconnect branch.
                        if (!ReadData())
                        {
                            if (_clientSocket.Connected)
                            {
                                _clientSocket.Close();
                                Log.Debug("Server closed connection");
                            }
                            Thread.Sleep(1000);
                        }
                        else
                            Thread.Sleep(100);
                    }
                    else
                    { //wait for connection
                        // A closed Socket cannot be connected again, so a new one is created for
                        // each reconnect cycle.
                        _clientSocket.Close();
                        _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        while (!_clientSocket.Connected)
                        {
                            try
                            {
                                pause.WaitOne();
                                // Connect throws while the server is unreachable; the catch waits
                                // 10 seconds before the next attempt.
                                _clientSocket.Connect(_serverIP, _port);
                                // The stream is replaced for each connection, and both parsers
                                // always read through this field.
                                _networkStream = new NetworkStream(_clientSocket);

                                Log.Info("Server Connected");
                                _pmsNotConDisplayed = false;
                            }
                            catch
                            {
                                Thread.Sleep(10000);

                                if (!_pmsNotConDisplayed)
                                {
                                    Log.Debug("Server not connected");
                                    _pmsNotConDisplayed = !_pmsNotConDisplayed;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                Log.Info("Connection thread was terminated");
            }
        }

        /// <summary>
        /// Reads one UHLL frame. A byte other than STX is consumed and ignored, and the method
        /// returns true. After STX comes a fixed header: a 2-digit message type, a 3-character DMM,
        /// 2 reserved characters, a 4-digit transaction and a 4-digit sequence number. Data fields
        /// follow until IsEndOfMess finds ETX plus a matching checksum, and every byte after STX is
        /// XORed into lrc. The method returns false when the stream ends, when the server sends a
        /// field id above 200, or on an exception; the receive loop then drops the connection.
        /// </summary>
        private bool ReadUhllObj()
        {
            byte[] tmpMess;
            byte lrc = 0;
            UHLLObj tmpObj;
            string tmpStr = string.Empty;
            try
            {
                tmpMess = new byte[1];

                if (_networkStream.Read(tmpMess, 0, tmpMess.Length) == 0)
                    return false;

                if (tmpMess[0] == Utilities.StxValue)
                {
                    tmpObj = new UHLLObj();
                    if (!ReadBytes(2, ref tmpStr, ref lrc))
                        return false;
                    // A non-numeric type leaves messType at 0, which fails the supported-list
                    // check below. The frame is then read in full but not queued.
                    UInt16.TryParse(tmpStr, out tmpObj.messType);
                    // The checksum covers the bytes after STX, starting with these two type
                    // characters.
                    lrc = (byte)((byte)tmpStr[0] ^ (byte)tmpStr[1]);

                    if (!ReadBytes(3, ref tmpStr, ref lrc))
                        return false;
                    tmpObj.dmm = tmpStr;

                    if (!ReadBytes(2, ref tmpStr, ref lrc)) //reserved for future use
                        return false;

                    if (!ReadBytes(4, ref tmpStr, ref lrc))
                        return false;
                    int.TryParse(tmpStr, out tmpObj.transaction);
                    if (!ReadBytes(4, ref tmpStr, ref lrc))
                        return false;
                    int.TryParse(tmpStr, out tmpObj.seqNo);

                    bool servDisconnect = false;
                    string val = string.Empty;
                    // Each pass of IsEndOfMess consumes two bytes. If they are not the
                    // ETX-and-checksum pair, they are returned in val as the first two digits of
                    // the field id.
                    while (!IsEndOfMess(out servDisconnect, out val,ref lrc))
                    {
                        UhllMess mess = new UhllMess();

                        // Reads the third digit of the field id. For the bytes "1", "4", "4", val
                        // becomes "14" and then "144", giving dfID 144.
                        if (!ReadBytes(1, ref tmpStr, ref lrc))
                            return false;
                        val += tmpStr;
                        int.TryParse(val, out mess.dfID);

                        // A field id above 200 shuts the socket down and ends the frame without
                        // queuing it.
                        if (mess.dfID > 200) //end of package, test rooms
                        {
                            _clientSocket.Shutdown(SocketShutdown.Both);
                            _clientSocket.Close();
                            return false;
                        }
                        if (!ReadBytes(3, ref tmpStr, ref lrc))
                            return false;
                        // Three-digit length of the data that follows. A non-numeric length parses
                        // as 0 and yields empty data.
                        int.TryParse(tmpStr, out mess.length);

                        if (!ReadBytes(mess.length, ref tmpStr, ref lrc))
                            return false;
                        mess.data = tmpStr;

                        tmpObj.messageList.Add(mess);
                    }
                    // The stream ended while the parser was looking for ETX, so the partial frame
                    // is discarded.
                    if (servDisconnect)
                        return false;
                    // Only types listed in Utilities.SupportedMessList reach the queue; other
                    // types are read in full and dropped.
                    if (Utilities.SupportedMessList.Contains(tmpObj.messType))
                    {
                        // Release is called only when the wait succeeded, which keeps the
                        // semaphore count balanced.
                        if (_messQueueSem.WaitOne(MaxSemWaitTime, false))
                        {
                            _recMessQueue.Enqueue(tmpObj);
                            _messQueueSem.Release();
                        }
                        else
                        {
                            _recMessQueue.Enqueue(tmpObj);
                        }
                    }
                    else if (tmpObj.messType < 14 && tmpObj.messType > 70)
                    {//read all data received
                        _networkStream.Seek(0, SeekOrigin.End);
                    }
                }
            }
            catch (Exception e)
            {
                // An abort from Disconnect returns false without logging.
                if (e is ThreadAbortException)
                    return false;
                Log.Error("An exception occured when reading Uhll message:");
                Log.Exception(e);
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
        /// Reads the next two bytes and decides whether the frame is over. With a running checksum
        /// L, the pair (ETX, X) ends the frame only when X equals L XOR ETX. Otherwise both bytes
        /// are XORed into lrc and returned as ASCII text. servDisconnect is true when fewer than
        /// two bytes could be read.
        /// </summary>
        private bool IsEndOfMess(out bool servDisconnect, out string value, ref byte lrc)
        {
            servDisconnect = false;
            value = string.Empty;
            try
            {
                byte[] tmpMess = new byte[2];
                int read = _networkStream.Read(tmpMess, 0, tmpMess.Length);
                // Read may return a single byte, so one more read fetches the second. A stream end
                // on that read still counts as fewer than two bytes.
                if (read == 1)
                    read += _networkStream.Read(tmpMess, 1, 1);
                if (servDisconnect = read < tmpMess.Length)
                {
                    return true;
                }
                lrc = (byte)(lrc ^ tmpMess[0]);
                if (tmpMess[0] == Utilities.EtxValue && lrc == tmpMess[1])
                    return true;
                lrc = (byte)(lrc ^ tmpMess[1]);
                value = Encoding.ASCII.GetString(tmpMess);
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Reads exactly length bytes, looping because Read can return fewer than requested. Each
        /// byte is XORed into lrc and the bytes are decoded as UTF-8. Returns false if the stream
        /// ends first; a length of 0 gives an empty string.
        /// </summary>
        private bool ReadBytes(int length, ref string value, ref byte lrc)
        {
            byte[] data = new byte[length];

            for (int read = 0, n; read < data.Length; read += n)
                if ((n = _networkStream.Read(data, read, data.Length - read)) == 0)
                    return false;

            foreach (byte b in data)
                lrc = (byte)(lrc ^ b);
            value = Encoding.UTF8.GetString(data);
            return true;
        }

        /// <summary>
        /// Reads one record delimited by STX and ETX. After a leading STX, the bytes up to ETX are
        /// collected (excluding both markers) and decoded as ASCII. Any other leading byte starts a
        /// skip up to the next ETX. Returns false only when the stream ends; an exception is logged
        /// and true is returned, so the connection stays open.
        /// </summary>
        private bool ReadFidelioMess()
        {
            byte[] tmpMess;
            List<byte> messBytes = new List<byte>();
            try
            {
                tmpMess = new byte[1];

                if (_networkStream.Read(tmpMess, 0, tmpMess.Length) == 0)
                    return false;

                if (tmpMess[0] == Utilities.StxValue)
                {//read Variable length packet
                    if (_networkStream.Read(tmpMess, 0, tmpMess.Length) == 0)
                        return false;
                    do
                    {
                        messBytes.Add(tmpMess[0]);
                        if (_networkStream.Read(tmpMess, 0, tmpMess.Length) == 0)
                            return false;
                    }
                    while (tmpMess[0] != Utilities.EtxValue);

                    string mess = Encoding.ASCII.GetString(messBytes.ToArray());
                    if (IsSuppMess(mess)) //enque only records of interest
                    {
                        if (_messQueueSem.WaitOne(MaxSemWaitTime, false))
                        {
                            _recMessQueue.Enqueue(mess);
                            _messQueueSem.Release();
                        }
                        else //put it anyway into the queue
                            _recMessQueue.Enqueue(mess);
                    }
                }
                else
                {
                    do
                    {
                        if (_networkStream.Read(tmpMess, 0, tmpMess.Length) == 0)
                            return false;
                    }
                    while (tmpMess[0] != Utilities.EtxValue);
                }
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while reading a fidelio message");
                Log.Exception(ex);
            }
            return true;

        }

        /// <summary>
        /// The record type is the text before the first '|'. For example, "AB|CD|" is checked as
        /// "AB" against FiasRecords.SuppMessages. A record without '|' is never queued.
        /// </summary>
        private bool IsSuppMess(string mess)
        {
            int firstIndex = mess.IndexOf('|');
            if (firstIndex == -1)
                return false;

            if (FiasRecords.SuppMessages.Contains(mess.Substring(0, firstIndex)))
                return true;

            return false;
        }

        /// <summary>
        /// Does nothing when the socket is not connected, so data passed during an outage is
        /// dropped. Each call starts its own BackgroundWorker, so calls return at once and several
        /// sends can be pending.
        /// </summary>
        public void SendData(object obj)
        {
            if (_clientSocket != null && _clientSocket.Connected)
            {
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(SendData_DoWork);
                worker.WorkerSupportsCancellation = true;
                worker.RunWorkerAsync(obj);
            }
        }
        private void SendData_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object obj = e.Argument;
                // Strings are sent as ASCII bytes. An object that is neither a string nor a byte[]
                // is not sent.
                if (obj is string)
                    obj = Encoding.ASCII.GetBytes(obj.ToString());
                try
                {
                    // The semaphore is released on both paths, and the catch rethrows so the outer
                    // handler logs the error.
                    semaphor.WaitOne();
                    if (obj is byte[])
                    {
                        _clientSocket.Send(obj as byte[]);
                    }
                    semaphor.Release();
                }
                catch (Exception ex)
                {
                    semaphor.Release();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when sending Uhll message:");
                Log.Exception(ex);
            }
        }


        /// <summary>
        /// Aborts the receive thread first so it cannot start a reconnect, then shuts down and
        /// closes the socket if it is still connected. Returns false if closing failed. The
        /// finalizer also calls this.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (_receiverTh != null && _receiverTh.IsAlive)
                    _receiverTh.Abort();

                if (_clientSocket != null && _clientSocket.Connected)
                {
                    try
                    {
                        _clientSocket.Shutdown(SocketShutdown.Both);
                        _clientSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("An error occurred when closing the tcp connection:");
                        Log.Exception(ex);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error when disconnecting the server");
                Log.Exception(e);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Has no effect for the client, which always connects to the address given to the
        /// constructor.
        /// </summary>
        public void SetConfIP(string str)
        {
        }
    }
}
