using System.Threading;

namespace syleZa
{
    /// <summary>
    /// A link to the PMS, as a client or as a server
    /// </summary>
    interface ITCPConn
    {
        bool Connected { get; }

        void Initialize(ManualResetEvent pause);

        void SendData(object obj);

        bool Disconnect();

        void SetConfIP(string str);
    }
}
