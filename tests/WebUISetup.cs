using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gizmox.WebGUI.Forms;
using LoggerNet;
using syleZa;

namespace Tests
{
    /// <summary>
    /// Points the web UI's Utilities at the data folder and phone-system install of ServiceSetup,
    /// with the web UI's language files in Data/Language
    /// </summary>
    public static class WebUISetup
    {
        private static bool _done;

        public static void Init()
        {
            ServiceSetup.Init();
            lock (ServiceSetup.Root)
            {
                if (_done)
                {
                    return;
                }
                string langDir = Path.Combine(ServiceSetup.DataPath, "Data/Language");
                Directory.CreateDirectory(langDir);
                string output = Path.GetDirectoryName(typeof(WebUISetup).Assembly.Location);
                foreach (string file in Directory.GetFiles(Path.Combine(output, "Language")))
                {
                    File.Copy(file, Path.Combine(langDir, Path.GetFileName(file)), true);
                }
                // Setting the paths runs the static constructor first, which reads the settings
                // from the machine's data folder (/usr/share/Hotelmodule, if there); what it would
                // read from the test's 3CXHotelConfFile.xml is set after it, the log included (one log
                // shared with the service's tests: the logger is one per process).
                Type utilities = typeof(telvoTia.Utilities);
                utilities.GetField("_appDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ServiceSetup.DataPath);
                utilities.GetField("appPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ServiceSetup.PbxPath);
                telvoTia.Utilities.ExistGroups = new List<string> { "Rooms" };
                telvoTia.Utilities.CurrentProtocol = SuppProtocols.Fidelio;
                if (telvoTia.Utilities.MadeCodeDict == null)
                {
                    telvoTia.Utilities.MadeCodeDict = new Dictionary<SuppProtocols, Dictionary<string, string>>();
                }
                // The hosting values ASP.NET sets in the application's domain, read by forms authentication
                foreach (string[] data in new[] { new[] { ".appDomain", "*" }, new[] { ".appPath", output + "/" }, new[] { ".appVPath", "/" }, new[] { ".appId", "tests" }, new[] { ".hostingVirtualPath", "/" } })
                {
                    AppDomain.CurrentDomain.SetData(data[0], data[1]);
                }
                telvoTia.PhoneSysMainForm.PipeName = "\\\\.\\pipe\\hotel-tests-" + Guid.NewGuid().ToString("N");
                Log.Init(ServiceSetup.LogFile, Log.Severity.All, 65535);
                _done = true;
            }
        }

        /// <summary>
        /// The control of that name in the tree below root (root included)
        /// </summary>
        public static T Find<T>(Control root, string name) where T : class
        {
            if (root.Name == name)
            {
                return root as T;
            }
            return root.Controls.Cast<Control>().Select(c => Find<T>(c, name)).FirstOrDefault(c => c != null);
        }
    }
}
