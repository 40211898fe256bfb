using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gizmox.WebGUI.Forms;
using HarmonyLib;
using LoggerNet;

namespace Tests
{
    /// <summary>
    /// Points the web UI's Utilities at the data folder and phone-system install of ServiceSetup,
    /// with the web UI's language files in Data/Language, before its static constructor reads them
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
                // The static constructor of Utilities reads its settings (log, groups, protocol, room
                // status codes) from the data folder under CommonApplicationData as soon as the class is
                // first touched, and Mono fixes that folder to /usr/share: it is made the test's root
                // before, so the data folder is ServiceSetup.DataPath. Setting the phone-system install
                // runs the static constructor.
                new Harmony("Tests.WebUISetup").Patch(AccessTools.Method(typeof(Environment), "UnixGetFolderPath"), new HarmonyMethod(typeof(WebUISetup), nameof(TestDataFolder)));
                typeof(telvoTia.Utilities).GetField("appPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ServiceSetup.PbxPath);
                // The hosting values ASP.NET sets in the application's domain, read by forms authentication
                foreach (string[] data in new[] { new[] { ".appDomain", "*" }, new[] { ".appPath", output + "/" }, new[] { ".appVPath", "/" }, new[] { ".appId", "tests" }, new[] { ".hostingVirtualPath", "/" } })
                {
                    AppDomain.CurrentDomain.SetData(data[0], data[1]);
                }
                telvoTia.PhoneSysMainForm.PipeName = "\\\\.\\pipe\\hotel-tests-" + Guid.NewGuid().ToString("N");
                // One log shared with the service's tests: the logger is one per process
                Log.Init(ServiceSetup.LogFile, Log.Severity.All, 65535);
                _done = true;
            }
        }

        private static bool TestDataFolder(Environment.SpecialFolder folder, ref string __result)
        {
            if (folder != Environment.SpecialFolder.CommonApplicationData)
            {
                return true;
            }
            __result = ServiceSetup.Root;
            return false;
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
