// Stand-in for the phone system's call-control API (TCX.PBXAPI), written for this project: it
// places no call, it records each MakeCall in Calls and appends it to Data/Calls.log beside the
// phone system's data file, where a try can see it.
using System;
using System.Collections.Generic;
using System.IO;
using TCX.Configuration;

namespace TCX.PBXAPI
{
    public class PBXConnection
    {
        /// <summary>
        /// Every call asked for, as "source->destination"
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public PBXConnection(string host, int port, string user, string password)
        {
        }

        public void MakeCall(string source, string destination)
        {
            string call = source + "->" + destination;
            lock (Calls)
            {
                Calls.Add(call);
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(PhoneSystem.DataFile), "Calls.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + call + Environment.NewLine);
            }
        }
    }
}
