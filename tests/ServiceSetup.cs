using System;
using System.IO;
using System.Reflection;
using TCX.Configuration;

namespace Tests
{
    /// <summary>
    /// Lays out, once per test run, a data folder of the service and a phone-system install in a
    /// folder of its own, and points the service's Utilities and the phone-system stand-in at them
    /// </summary>
    public static class ServiceSetup
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "hotel-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string DataPath = Path.Combine(Root, "Hotelmodule");
        public static readonly string PbxPath = Path.Combine(Root, "PhoneSystem") + "/";
        private static readonly string Output = Path.GetDirectoryName(typeof(ServiceSetup).Assembly.Location);
        private static bool _done;

        public static string LogFile
        {
            get { return Path.Combine(DataPath, "Data/Logs/HotelService.log"); }
        }

        public static void Init()
        {
            lock (Root)
            {
                if (_done)
                {
                    return;
                }
                Directory.CreateDirectory(Path.Combine(DataPath, "Bin"));
                Directory.CreateDirectory(Path.Combine(DataPath, "Data/Logs"));
                Directory.CreateDirectory(Path.Combine(DataPath, "Data/WakeupCalls"));
                Directory.CreateDirectory(Path.Combine(PbxPath, "Bin"));
                Directory.CreateDirectory(Path.Combine(PbxPath, "Data"));
                File.Copy(Path.Combine(Output, "3CXHotelConfFile.xml"), Path.Combine(DataPath, "Bin/3CXHotelConfFile.xml"));
                File.WriteAllText(Path.Combine(PbxPath, "Bin/3CXPhoneSystem.ini"),
                    "[General]\nCMHost=127.0.0.1\n[ConfService]\nDBHost=127.0.0.1\nDBPort=5432\ndbUser=phonesystem\ndbPassword=phonesystem\nDBName=phonesystem\n");
                ResetPhoneSystem();
                Type utilities = typeof(syleZa.Utilities);
                utilities.GetField("_appDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DataPath);
                utilities.GetField("appPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PbxPath);
                _done = true;
            }
        }

        /// <summary>
        /// Puts the sample data file in place again and makes the stand-in load it anew
        /// </summary>
        public static void ResetPhoneSystem()
        {
            string dataFile = Path.Combine(PbxPath, "Data/PhoneSystem.xml");
            File.Copy(Path.Combine(Output, "PhoneSystem.xml"), dataFile, true);
            PhoneSystem.DataFile = dataFile;
        }
    }
}
