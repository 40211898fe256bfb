/*
 * Static helpers for a web-forms UI. Type initialization reads an app-settings document to set up
 * logging, the group list and the active protocol with its maid-code tables. It also builds one
 * shared Npgsql connection from an ini file found through the registry. Database calls share that
 * connection under a lock: ExecQuery opens it on demand, while OpeDBConn and CloseDBConn keep a
 * count and close it only at zero. GeneratePhoneBook reads the first tenant's extensions and phone
 * book, sorts them by full name, writes the same entries to a CSV and six XML files, and then
 * writes an optional per-device file for one extension. Other members resolve folders, validate
 * input, mark form controls with errors and restart a fixed-name Windows service.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Drawing;
using System.Xml;
using TCX.Configuration;
using LoggerNet;
using Microsoft.Win32;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using System.Runtime.InteropServices;
using System.Text;
using telvoTia.Base_Controls;
using System.Data;
using Npgsql;
using System.Globalization;
using System.Threading;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using cmStatus;
using syleZa;
using System.Linq;
using System.Security.Cryptography;

namespace telvoTia
{
    /// <summary>
    /// Summary description for Utilities.
    /// </summary>
    public static class Utilities
    {
        #region Nested
        /// <summary>
        /// One phone book row. It is built from an extension or a phone book entry, sorted by
        /// FullName, and written to every directory file.
        /// </summary>
        public class PhoneBookObj
        {
            public string FName;
            public string LName;
            public string PhoneNo;
            public string FullName;
            public string Email;

            /// <summary>
            /// FullName inserts a space only when both parts are non-empty. For example, "Ann" and
            /// "Lee" give "Ann Lee", while "" and "Lee" give "Lee". eMail must not be null because
            /// it is trimmed; callers pass string.Empty when there is no address.
            /// </summary>
            public PhoneBookObj(string fName, string lName, string phoneNo, string eMail)
            {
                FName = fName;
                LName = lName;
                PhoneNo = phoneNo;
                Email = eMail.Trim();

                if (FName != string.Empty && LName != string.Empty)
                    FullName = string.Format("{0} {1}", FName, LName);
                else
                    FullName = string.Format("{0}{1}", FName, LName);
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// These are the ASCII start-of-text and end-of-text control byte values.
        /// </summary>
        public const byte StxValue = 2;
        public const byte EtxValue = 3;
        #endregion
        /// <summary>
        /// Matches a whole string of one or more digits, so an empty string fails. In .NET, \d also
        /// accepts non-ASCII Unicode digits.
        /// </summary>
        public static Regex NumericRegExp = new Regex(@"^\d+$");
        #region Properties
        public static bool DbServerInit = false;
        public static List<int> SupportedMessList = new List<int> { 14, 15, 17, 18, 19, 22, 28, 36, 60 };
        #endregion
        /// <summary>
        /// Written to the log at startup by the static constructor.
        /// </summary>
        public static string sVersion = "2.0.";
        private static string appPath = string.Empty;
        private static string _appDataPath = string.Empty;     
        public static Regex EmailRegEx = new Regex(Extension.RegexEmail);
        public static Regex IPValidatorRegex = new Regex(PhoneDevice.RegexIP);
        /// <summary>
        /// Always 0; no tenant lookup is done here.
        /// </summary>
        public static int CurrentTenant
        {
            get
            {
                return 0;
            }
        }
        public static int SempTimeOut = 300;
        public static int TimeOutForNotif = 60000;
        public static int SemTimeOut = 2000;
        public static bool HotelLicenceLoaded = false;
        public static Licence HotelLicence = new Licence();
        /// <summary>
        /// Built during type initialization, before the static constructor body runs. GetConnStr is
        /// called here and reads the registry and the ini file, but the connection is not opened
        /// yet. ExecQuery, OpeDBConn and CloseDBConn all lock on this object.
        /// </summary>
        private static NpgsqlConnection DBConn = new NpgsqlConnection(Utilities.GetConnStr());
        /// <summary>
        /// Counts open requests. OpeDBConn adds one and CloseDBConn subtracts one, closing at zero.
        /// A CloseDBConn with no matching OpeDBConn drives the count below zero, and the connection
        /// then stays open until the count gets back to zero.
        /// </summary>
        private static int dbConnCount = 0;
        /// <summary>
        /// This variable contains the list of existed groups from 3CXHotelConf.xml file. Used for image attachments for the rooms
        /// </summary>
        private static List<string> existGroups;
        /// <summary>
        /// Max cmLicense file size
        /// </summary>
        public static int MaxFileSize = 1048576;
        private static Dictionary<string, string> FidelioMaidCodeDict;
        private static Dictionary<string, string> tcxPMSMaidCodeDict;
        /// <summary>
        /// Maps each protocol to its code table, filled in by the static constructor. LodgicLink
        /// and None get empty tables, so a lookup by protocol still finds a dictionary. If
        /// initialization throws before this is built, it stays null.
        /// </summary>
        public static Dictionary<SuppProtocols, Dictionary<string, string>> MaidCodeDict;
        /// <summary>
        /// Stays TCXPMS when the settings have no protocol node or its text does not parse.
        /// </summary>
        public static SuppProtocols CurrentProtocol = SuppProtocols.TCXPMS;

        #region DllImport
        /// <summary>
        /// This is the ANSI entry point, so the buffer is decoded with Encoding.Default in
        /// GetPrivateProfileSectString.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        private static extern int GetPrivateProfileString(string lpAppName, string keyName, string def, byte[] lpReturnedString, int size, string filePath);
        #endregion

        #region ctor
        /// <summary>
        /// Every step runs inside one try block. A failure is logged and leaves the remaining
        /// settings at their field defaults.
        /// </summary>
        static Utilities()
        {
            // Instantiate the log manager
            try
            {
                XmlDocument iniDoc = ConfigurationManager.InitSettings();
                
                string logFilename = ConfigurationManager.AppSettings["log_filename"];
                string logLevelstr = ConfigurationManager.AppSettings["log_level"];
                string logSizeStr = ConfigurationManager.AppSettings["log_size"];            

                // Each missing or empty setting falls back to a literal default, and StringToInt
                // then parses the numeric ones. A non-numeric value becomes 0.
                if (logFilename == null || logFilename == string.Empty)
                {
                    logFilename = "3CxHotelAppUtility.log";
                }
                if (logLevelstr == null || logLevelstr == string.Empty)
                {
                    logLevelstr = "65535";
                }
                if (logSizeStr == null || logSizeStr == string.Empty)
                {
                    logSizeStr = "2048";
                }

                // Create the path to log file
                logFilename = Path.Combine(AppDataPath, Path.Combine(LogPath, logFilename));
                
                // Application logging
                Log.Init(logFilename, Log.Severity.All, 65535);
                // Log.Init first starts at full severity; the configured level and size then
                // replace those values.
                Log.SetSeverityLevel(Log.Severity.All, Utilities.StringToInt(logLevelstr));
                Log.mMaxSize = Utilities.StringToInt(logSizeStr);
                Log.Info("Log version: " + sVersion);

                //ConfiguartionManager GROUPS
                XmlNode groupsNode = iniDoc.SelectSingleNode("appSettings/GROUPS");
                // GROUPS is a comma-separated list. MANAGEMENT is stored internally as
                // __MANAGEMENT__, the same form SaveGroups writes. For example, "A,MANAGEMENT,B"
                // becomes [A, B, __MANAGEMENT__], because the renamed item moves to the end.
                if (groupsNode != null)
                {
                    string groupStr = groupsNode.InnerText;
                    string[] groups = groupStr.Split(',');
                    existGroups = new List<string>(groups);
                    if (existGroups.Contains("MANAGEMENT"))
                    {
                        existGroups.Remove("MANAGEMENT");
                        existGroups.Add("__MANAGEMENT__");
                    }
                }
                //ConfiguartionManager protocol
                groupsNode = iniDoc.SelectSingleNode("appSettings/Hotel_Service_Module/protocol");
                // The default is set again before parsing, so a failed Enum.Parse keeps TCXPMS.
                // Parsing is case-sensitive, and the text is trimmed first.
                if (groupsNode != null)
                {
                    CurrentProtocol = SuppProtocols.TCXPMS;
                    try
                    {
                        CurrentProtocol = (SuppProtocols)Enum.Parse(typeof(SuppProtocols), groupsNode.InnerText.Trim());
                    }
                    catch (Exception ex)
                    {
                        Log.Error("An error occurred while reading the protocol type from conf file. Check the conf file");
                        Log.Exception(ex);
                    }
                }

                //initialize the MaidCodeDictionaries
                FidelioMaidCodeDict = new Dictionary<string, string>();
                // Keys are the numeric codes as strings, and values are text keys. The two
                // protocols use different code ranges: 1–6 here, 1–9 below.
                FidelioMaidCodeDict.Add("1", "roomstat.fidelio.dirtyvacant");
                FidelioMaidCodeDict.Add("2", "roomstat.fidelio.dirtyoccup");
                FidelioMaidCodeDict.Add("3", "roomstat.fidelio.cleanvacant");
                FidelioMaidCodeDict.Add("4", "roomstat.fidelio.cleanoccup");
                FidelioMaidCodeDict.Add("5", "roomstat.fidelio.inspectedvacant");
                FidelioMaidCodeDict.Add("6", "roomstat.fidelio.inspectedoccup");

                tcxPMSMaidCodeDict = new Dictionary<string, string>();
                tcxPMSMaidCodeDict.Add("1", "roomstat.pms.maidpresent");
                tcxPMSMaidCodeDict.Add("2", "roomstat.pms.clean");
                tcxPMSMaidCodeDict.Add("3", "roomstat.pms.notclean");
                tcxPMSMaidCodeDict.Add("4", "roomstat.pms.outofservice");
                tcxPMSMaidCodeDict.Add("5", "roomstat.pms.tobeinspected");
                tcxPMSMaidCodeDict.Add("6", "roomstat.pms.occupclean");
                tcxPMSMaidCodeDict.Add("7", "roomstat.pms.occupnotclean");
                tcxPMSMaidCodeDict.Add("8", "roomstat.pms.vacantclean");
                tcxPMSMaidCodeDict.Add("9", "roomstat.pms.vacantnotclean");    

                MaidCodeDict = new Dictionary<SuppProtocols, Dictionary<string, string>>();
                MaidCodeDict.Add(SuppProtocols.Fidelio, FidelioMaidCodeDict);
                MaidCodeDict.Add(SuppProtocols.TCXPMS, tcxPMSMaidCodeDict);
                MaidCodeDict.Add(SuppProtocols.LodgicLink, new Dictionary<string, string>());
                MaidCodeDict.Add(SuppProtocols.None, new Dictionary<string,string>());

            }
            catch (Exception ex)
            {
                Log.Error("Error in loading the groups.");
                Log.Exception(ex);
            }

            // This guarantees a non-null list, so SaveGroups and ExistGroups callers can use it
            // even when the settings had no GROUPS node or loading failed.
            if (existGroups == null)
            {
                existGroups = new List<string>();
            }
        }

        #endregion

        #region AvLAnguages

        private static CultureInfo enCulture = null;
        private static Dictionary<string, string> langDict;
        /// <summary>
        /// Lazily maps each language element name to its file name. The result is cached after the
        /// first call, even when it is empty or partial, so later changes to the files are not
        /// picked up in the same process.
        /// </summary>
        public static Dictionary<string, string> AvLAnguages
        {
            get
            {
                // For example, <languages><en>en.xml</en></languages> gives {"en": "en.xml"} only
                // if en.xml exists in the language folder.
                if (langDict == null)
                {
                    langDict = new Dictionary<string, string>();

                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        string filePath = Path.Combine(Path.Combine(AppDataPath, Utilities.LangFolder), "HotelLanguages.xml");
                        // When the file is missing, the empty dictionary is returned and stays
                        // cached.
                        if (!File.Exists(filePath))
                        {
                            return langDict;
                        }

                        doc.Load(filePath);
                        XmlNode langsNode = doc.SelectSingleNode("languages");
                        string langFolderPath = Path.Combine(AppDataPath, Utilities.LangFolder);
                        // A missing <languages> root makes langsNode null; the loop then throws
                        // and the catch returns an empty dictionary.
                        char[] invalidChars = Path.GetInvalidPathChars();

                        //add each language tag
                        foreach (XmlNode node in langsNode.ChildNodes)
                        {
                            // The first element with a given name wins, and later duplicates are
                            // ignored.
                            if (langDict.ContainsKey(node.Name.Trim()))
                            {
                                continue;
                            }
                            // Text containing invalid path characters is skipped before
                            // Path.Combine, which would throw on it.
                            if (node.InnerText.Trim().IndexOfAny(invalidChars) >= 0)
                            {
                                continue;
                            }

                            bool fileExists = File.Exists(Path.Combine(langFolderPath, node.InnerText.Trim()));

                            if (fileExists)
                            {
                                langDict.Add(node.Name.Trim(), node.InnerText.Trim());
                            }
                        }
                    }
                    catch
                    {
                        // Entries added before the exception are kept and cached.
                        return langDict;
                    }
                }
                return langDict;
            }
        }

        #endregion

        /// <summary>
        /// Saves the groups in the xml from the value of the property
        /// </summary>
        /// <param name="groupsStr"></param>
        /// <param name="doc"></param>
        public static bool SaveGroups(string groupsStr, XmlDocument doc)
        {
            try
            {
                        // Returns false with no XML change when the new list holds the same groups
                        // as existGroups, ignoring order. For example, existing [A, B] and "B,A"
                        // give false, while "A" gives true. The document is only edited in memory;
                        // saving it is left to the caller. If an exception is logged, the method
                        // still returns true.
                        if (groupsStr.Contains("MANAGEMENT"))
                        {
                            groupsStr = groupsStr.Replace("MANAGEMENT", "__MANAGEMENT__");
                        }

                        string[] groups = groupsStr.Split(',');
                        List<string> tmpGroups = new List<string>(groups);

                        bool groupsChanged = false;
                        // Two one-way checks together make a set comparison: a new group is
                        // missing from the old list, or an old group is missing from the new one.
                        foreach (string group in tmpGroups)
                        {
                            if (!existGroups.Contains(group))
                            {
                                groupsChanged = true;
                                break;
                            }
                        }
                        foreach (string group in existGroups)
                        {
                            if (!tmpGroups.Contains(group))
                            {
                                groupsChanged = true;
                                break;
                            }
                        }

                        if (!groupsChanged)
                        {
                            return false;
                        }                    
                    
                    // The in-memory list is replaced before the XML is touched, so it already
                    // holds the new groups even if the node update below throws.
                    existGroups = tmpGroups;

                    XmlNode appNode = doc.SelectSingleNode("appSettings");            

                    XmlNode xmlNode = appNode.SelectSingleNode("GROUPS");
                    // Reuses an existing GROUPS element under appSettings, or appends one.
                    if (xmlNode != null)
                    {
                        xmlNode.InnerText = groupsStr;
                    }
                    else
                    {
                        XmlElement newGroups = doc.CreateElement("GROUPS");
                        newGroups.AppendChild(doc.CreateTextNode(groupsStr));

                        appNode.AppendChild(newGroups);
                    }               
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while saving the groups node.");
                Log.Exception(ex);
            }
            return true;
        }
        /// <summary>
        /// Return the list of existed groups from 3CXHotelConf.xml file. Used for image attachments for the rooms
        /// </summary>
        public static List<string> ExistGroups
        {
            get
            {
                return existGroups;
            }
            set
            {
                existGroups = value;
            }
        }

        public static string DataFolder
        {
            get
            {
                return Environment.GetFolderPath(
             Environment.SpecialFolder.CommonApplicationData);
            }
        }

		/// <summary>
		/// Cached as CommonApplicationData\Hotelmodule. The log path, the language files and other
		/// relative paths are joined under it.
		/// </summary>
		public static string AppDataPath
		{
            get
            {
                if (_appDataPath == string.Empty)
                {
                    _appDataPath = Path.Combine(DataFolder, "Hotelmodule");
                }
                return _appDataPath;
            }
		}

        public static string AppPath
        {
            get
            {
                if (appPath == string.Empty)
                {
                    RegistryKey pbxRegistryKey;

                    // A 32-bit process reads the key directly. A 64-bit process reads the
                    // Wow6432Node view, where values written by 32-bit installers are kept.
                    if (IntPtr.Size == 4)
                    {
                        pbxRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\3CX\PhoneSystem");
                    }
                    else
                    {
                        pbxRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\3CX\PhoneSystem");
                    }
                    // A missing key throws a NullReferenceException here. If the value is missing,
                    // appPath becomes null, which is not string.Empty, so null is then returned on
                    // every later call without reading the registry again.
                    appPath = (string)pbxRegistryKey.GetValue("AppPath");
                    return appPath;
                }
                else
                {
                    return appPath;
                }
            }
        }

        public static string RecordingFolder
        {
            get
            {
                return @"3cx\Data\Recordings";
            }
        }

        public static string VoiceMailData
        {
            get
            {
                return @"3CX\Data\Ivr\Voicemail\Data";
            }
        }
        public static string VoiceMail
        {
            get
            {
                return @"3CX\Data\Ivr\Voicemail\Extensions";
            }
        }
        public static string MainIniFile
        {
            get
            {
                return @"Bin\3CXPhoneSystem.ini";
            }
        }
        public static string LangFolder
        {
            get
            {
                return @"Data\Language";
            }
        }
        #region Folders
        public static string MediaFiles
        {
            get
            {
                return @"Data\MediaFiles";
            }
        }

        public static string WakeupCallsPath
        {
            get
            {
                return @"Data\WakeupCalls\Wakeup_Calls.xml";
            }
        }
        /// <summary>
        /// These paths use forward slashes; Path.Combine and the Windows file APIs accept both
        /// separators.
        /// </summary>
        public static string ConfFile
        {
            get
            {
                return @"Bin/3CXHotelConfFile.xml";
            }
        }
        public static string LicPath
        {
            get
            {
                return @"Bin/License/3CXHotelLicense.bin";
            }
        }
        public static string LogPath
        {
            get
            {
                return @"Data\Logs";
            }
        }
        public static string MinibarLogPath
        {
            get
            {
                return @"Data\Logs\Minibar.log";
            }
        }
        public static string CallChargeLogPath
        {
            get
            {
                return @"Data\Logs\CallCharge.log";
            }
        }
        #endregion

        public static bool IsFreeVersion
        {
            get
            {
                // True unless the licence is a hotel product that is also enabled. A non-hotel
                // product gives true, and an enabled hotel product gives false.
                return !HotelLicence.isHotelProduct() || (HotelLicence.isHotelProduct() && !HotelLicence.isHotelEnabled());
            }
        }

        public static bool IsPMSLicense
        {
            get
            {
                return HotelLicence.isHotelPMS();
            }
        }

        #region Methods

        /// <summary>
        /// Returns defaultStr when the key is missing. The 255-byte buffer limits the value to 254
        /// characters plus its terminating zero.
        /// </summary>
        public static string GetPrivateProfileSectString(string sectName, string keyName, string filePath, string defaultStr)
        {
            string strResult = string.Empty;
            byte[] bytes = new byte[255];
            try
            {
                GetPrivateProfileString(sectName, keyName, defaultStr, bytes, bytes.Length, filePath);
                // The API writes a zero-terminated string into a zero-filled buffer. Splitting on
                // '\0' and keeping the first piece removes the padding. Split always returns at
                // least one element, so the result can be an empty string but never a missing one.
                string strTemp = Encoding.Default.GetString(bytes);
                string[] strDouble = strTemp.Split(new char[] { '\0' });
                if (strDouble.Length > 0)
                {
                    strResult = strDouble[0];
                }
            }
            catch (Exception ex) { throw (ex); }
            return strResult;
        }

        /// <summary>
        /// Focus is moved to the marked box so the user lands on the field in error.
        /// </summary>
        public static void SetError(Control box, Control caption)
        {
            caption.ForeColor = Color.Red;
            box.BorderStyle = BorderStyle.FixedSingle;
            box.BorderWidth = 2;
            box.BorderColor = Color.Red;
            box.Focus();
        }
        public static void ClearError(Control box, Control caption)
        {
            // Only undoes what SetError did. A box whose border is not red is left as it is.
            if (box.BorderColor == Color.Red)
            {
                caption.ForeColor = Color.Black;
                box.BorderStyle = BorderStyle.Inset;
                box.BorderWidth = 1;
                box.BorderColor = Color.Black;
            }
        }

        /// <summary>
        /// Returns 0 for every input that is not a valid int: empty, null (Trim throws inside the
        /// try), non-numeric or overflowing. For example, " 42 " gives 42, while "abc" and
        /// "99999999999" give 0, so 0 cannot be told apart from a real zero.
        /// </summary>
        public static int StringToInt(string str)
        {
            if (str == string.Empty)
            {
                return 0;
            }
            int result = int.MinValue;

            try
            {
                result = int.Parse(str.Trim());
            }
            catch(Exception) 
            { 
                return 0;
            }

            return result;
        }

        public static void OpenLinkNewTab(string link)
        {
            LinkParameters lp = new LinkParameters();
            lp.Target = "_top";

            // Targeting "_top" runs the javascript URL in the top window, where window.open shows
            // the link in a new window or tab. The link is pasted into a single-quoted script
            // string.
            Link.Open("javascript:void(window.open('" + link + "'))", lp);
        }

        public static void ControlToPanel(Panel panel, Control ctrl)
        {
            if (ctrl != null && panel != null)
            {
                // Only the first child is disposed before all children are removed, so the panel
                // is used to host one control at a time.
                if (panel.Controls.Count > 0)
                {
                    panel.Controls[0].Dispose();
                }

                panel.Controls.Clear();

                ctrl.Dock = DockStyle.Top;
                panel.Controls.Add(ctrl);
            }
        }

        public static string GetConnStr()
        {
            // Reads the ConfService section of AppPath\Bin\3CXPhoneSystem.ini. For example,
            // DBHost=localhost and DBPort=5432 give "Server=localhost; Port=5432; User Id=...;". A
            // missing key leaves an empty value after its label.
            string iniFilePath = Path.Combine(AppPath, MainIniFile);
            return "Server=" + Utilities.GetPrivateProfileSectString("ConfService", "DBHost", iniFilePath, string.Empty)
                 + "; Port=" + Utilities.GetPrivateProfileSectString("ConfService", "DBPort", iniFilePath, string.Empty)
                 + "; User Id=" + Utilities.GetPrivateProfileSectString("ConfService", "dbUser", iniFilePath, string.Empty)
                 + "; Password=" + Utilities.GetPrivateProfileSectString("ConfService", "dbPassword", iniFilePath, string.Empty)
                 + "; Database=" + Utilities.GetPrivateProfileSectString("ConfService", "DBName", iniFilePath, string.Empty)
                 + ";";
        }

        /// <summary>
        /// Sets the calling thread's culture to en-US as a side effect, then uses the one shared
        /// connection, one query at a time; it opens the connection if needed and never closes it.
        /// </summary>
        public static DataSet ExecQuery(string query)
        {
            // Any exception from opening the connection or filling the DataSet reaches the caller.
            // ExecQuery does not change dbConnCount, so a connection it opens stays open until a
            // CloseDBConn brings the count to zero.
            DataSet dsResult = null;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // The lock serializes queries with OpeDBConn and CloseDBConn, so the connection is
                // not closed while Fill is running.
                lock (DBConn)
                {
                    if (DBConn.State != ConnectionState.Open)
                    {
                        DBConn.Open();
                    }
                    dsResult = new DataSet();
                    NpgsqlDataAdapter dataAdapter = new NpgsqlDataAdapter(query, DBConn);
                    // Fill adds one DataTable per result set the query returns.
                    dataAdapter.Fill(dsResult);
                }
            }
            catch (Exception ex) { throw (ex); }
            return dsResult;
        }
        /// <summary>
        /// Must be paired with exactly one CloseDBConn; the count decides when the shared
        /// connection really closes.
        /// </summary>
        public static void OpeDBConn()
        {
            lock (DBConn)
            {
                dbConnCount++;
                if (DBConn.State != ConnectionState.Open)
                {
                    DBConn.Open();
                }
            }
        }
        public static void CloseDBConn()
        {
            lock (DBConn)
            {
                dbConnCount--;
                // For example, after two OpeDBConn calls, the first CloseDBConn leaves the count
                // at 1 and the connection open, and the second closes it.
                if (dbConnCount == 0)
                {
                    DBConn.Close();
                }
            }
        }

        public static bool IsSrvRunning()
        {
            ServiceController sc = new ServiceController("3CXHotelModuleService");
            // The constructor never returns null. Reading Status for a service that is not
            // installed throws, and this method does not catch that.
            if (sc != null && sc.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            return false;
        }

        public static void RestartHotelServ()
        {
            ServiceController sc = new ServiceController("3CXHotelModuleService");
            try
            {
                if (sc != null)
                {
                    // Each wait is capped at 60 seconds. A WaitForStatus timeout throws, which
                    // ends in the catch below with the same message box.
                    TimeSpan timeout = new TimeSpan(0, 0, 60);

                    if (sc.CanStop)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        // After the service reports Stopped, an extra 3-second pause comes before
                        // the restart.
                        System.Threading.Thread.Sleep(3000);
                    }
                    // ServiceController caches Status, so Refresh is needed before the state is
                    // read again.
                    sc.Refresh();
                    if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        sc.Refresh();
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            MessageBox.Show(Language.GetTranslation("genSettings.servcannotstart").Replace("%%srvname%%", "3CXHotelModuleService"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // Also reached when the service could not be stopped and is still running
                        // or starting, so no start is attempted.
                        MessageBox.Show(Language.GetTranslation("genSettings.servcannotstart").Replace("%%srvname%%", "3CXHotelModuleService"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);                        
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(Language.GetTranslation("genSettings.servcannotstart").Replace("%%srvname%%", "3CXHotelModuleService"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.Error("An error occurred while restarting the service");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Accepts 1 to 65535; anything that does not parse is rejected.
        /// </summary>
        public static bool IsValidPort(string port)
        {
            // For example, "8080" gives true, while "0", "70000" and "" give false.
            int ctrlPort = StringToInt(port);
            if (ctrlPort > 0 && ctrlPort <= 65535)
            {
                return true;
            }
            return false;
        }

        public static void DeleteVoiceMails(string vmPath)
        {
            if (Directory.Exists(vmPath))
            {
                // Only files directly in the folder are deleted; subfolders are untouched. A
                // missing folder is a no-op, and a file that cannot be deleted is skipped.
                string[] vmFiles = Directory.GetFiles(vmPath);
                foreach (string file in vmFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { continue; }
                }
            }
        }
        /// <summary>
        /// Here we can not rely on Extension.IsCheckedIn since if the proxy is disabled you gan get the startdlist.xml manually and put it to app folder
        /// </summary>
        /// <param name="ext"></param>
        public static bool IsExtCheckedIn(Extension ext)
        {
            // Checked in means the STARTTIME property exists and has a non-empty value, and the
            // extension has a first or last name. For example, STARTTIME set with both names empty
            // gives false.
            DNProperty starttimeProp = ext.GetPropertyByName("STARTTIME");
            if (starttimeProp != null)
            {
                if (ext.FirstName != string.Empty || ext.LastName != string.Empty)
                {
                    return starttimeProp.Value != string.Empty;
                }
            }
            return false;
        }

        /// <summary>
        /// Created on first use and reused after that.
        /// </summary>
        public static CultureInfo EnCulture
        {
            get
            {
                if (enCulture == null)
                {
                    enCulture = CultureInfo.CreateSpecificCulture("en-US");
                }
                return enCulture;
            }
        }

        /// <summary>
        /// dn only selects the optional per-device file. Any exception is logged, not thrown, and
        /// the finally block closes every writer and the CSV stream.
        /// </summary>
        internal static void GeneratePhoneBook(DN dn)
        {
            //Wrapped this method into a try-catch block, because if it failes in runtime throws an Access Denied exception 
            //when tries to update the ../conf/default/provisioning directory. 
            StreamWriter astraStream = null;
            Dictionary<string, XmlTextWriter> streamDict = new Dictionary<string, XmlTextWriter>();
            try
            {
                // With no tenant, the method returns before any file is created; finally then has
                // no writers to close.
                Tenant[] tenant = PhoneSystem.Root.GetTenants();
                if (tenant.Length == 0)
                {
                    return;
                }

                Tenant tn = PhoneSystem.Root.GetTenants()[0];
                
                Encoding UTF = new UTF8Encoding();

                // All files go to the provisioning folder under CommonApplicationData and
                // overwrite earlier versions.
                string provisioningPath = Path.Combine(DataFolder, @"3CX\Data\Http\Interface\provisioning");
                
                astraStream = new StreamWriter(Path.Combine(provisioningPath, "aastra_phonebook.csv"));
                streamDict["grandStreamXml"] = new XmlTextWriter(Path.Combine(provisioningPath, "gs_phonebook.xml"), UTF);
                streamDict["snomXml"] = new XmlTextWriter(Path.Combine(provisioningPath, "snom_phonebook.xml"), UTF);
                streamDict["polycomXml"] = new XmlTextWriter(Path.Combine(provisioningPath, "000000000000-directory.xml"), UTF);
                streamDict["yealinkXml"] = new XmlTextWriter(Path.Combine(provisioningPath, "yealink_phonebook.xml"), UTF);
                streamDict["ciscoXml"] = new XmlTextWriter(Path.Combine(provisioningPath, "cisco_phonebook.xml"), UTF);
                streamDict["tcxPhone"] = new XmlTextWriter(Path.Combine(provisioningPath, "3CXPhone-directory.xml"), UTF);


                // Each writer gets its document header and root element here. The polycomXml
                // writer also opens item_list inside directory, so it has two open elements.
                streamDict["polycomXml"].Formatting = Formatting.Indented;
                streamDict["polycomXml"].WriteStartDocument();
                streamDict["polycomXml"].WriteComment("$RCSfile: 000000000000-directory~.xml,v $  $Revision: 1.3 $ ");
                streamDict["polycomXml"].WriteStartElement("directory");                
                streamDict["polycomXml"].WriteStartElement("item_list");

                streamDict["grandStreamXml"].Formatting = Formatting.Indented;
                streamDict["grandStreamXml"].WriteStartDocument();
                streamDict["grandStreamXml"].WriteStartElement("AddressBook");

                //snom
                streamDict["snomXml"].Formatting = Formatting.Indented;
                streamDict["snomXml"].WriteStartDocument();
                streamDict["snomXml"].WriteStartElement("tbook");

                //Yealink
                streamDict["yealinkXml"].Formatting = Formatting.Indented;
                streamDict["yealinkXml"].WriteStartDocument();
                // The yealinkXml root gets Title and Prompt children before any DirectoryEntry.
                streamDict["yealinkXml"].WriteStartElement("XXXIPPhoneDirectory");
                streamDict["yealinkXml"].WriteAttributeString("clearlight", "true");
                streamDict["yealinkXml"].WriteElementString("Title", "Phonelist");
                streamDict["yealinkXml"].WriteElementString("Prompt", "Prompt");

                //Cisco 
                streamDict["ciscoXml"].Formatting = Formatting.Indented;
                streamDict["ciscoXml"].WriteStartDocument();
                streamDict["ciscoXml"].WriteStartElement("CiscoIPPhoneDirectory");

                streamDict["tcxPhone"].Formatting = Formatting.Indented;
                streamDict["tcxPhone"].WriteStartDocument();
                streamDict["tcxPhone"].WriteStartElement("tbook");
                
                Extension[] extensions = tn.GetExtensions();

                int entryCnt = 0;


                // Extensions whose first and last names are both blank or whitespace are left out.
                // Phone book entries are added whatever their names.
                List<PhoneBookObj> phoneBookList = new List<PhoneBookObj>();
                foreach (Extension ext in extensions)
                {
                    if (ext.FirstName.Trim() == string.Empty && ext.LastName.Trim() == string.Empty)
                        continue;
                    phoneBookList.Add(new PhoneBookObj(ext.FirstName, ext.LastName, ext.Number, ext.EmailAddress));
                }

                PhoneBookEntry[] phoneBookEntries = tn.GetPhoneBookEntries();
                foreach (PhoneBookEntry phEn in phoneBookEntries)
                {
                    phoneBookList.Add(new PhoneBookObj(phEn.FirstName, phEn.LastName, phEn.PhoneNumber.Trim(), string.Empty));
                }

                // Sorted by trimmed FullName using the current culture's string comparison, so
                // every file lists entries in the same order.
                phoneBookList.Sort(ComparePhoneObj);
                foreach (var phObj in phoneBookList)
                {
                        entryCnt++;
                                    
                        SavePhoneBookEntry(streamDict, astraStream, phObj, entryCnt);
                }


                // Closes item_list so the polycomXml writer, like the others, has only its root
                // left open.
                streamDict["polycomXml"].WriteEndElement();

                // Each writer has exactly one open root left at this point; closing it and the
                // writer flushes the file. After an exception earlier, the writers are closed in
                // the finally block below, leaving the files partly written.
                foreach (KeyValuePair<string, XmlTextWriter> kv in streamDict)
                {
                    kv.Value.WriteEndElement();
                    kv.Value.Close();
                }

                astraStream.Flush();
                astraStream.Close();

                SavePersPhoneBook(provisioningPath, phoneBookList, UTF, dn);
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while writing the phone book directory");
                Log.Exception(ex);
            }
            finally
            {
                // After a normal run these writers and the stream were already closed above. After
                // an exception this closes them, leaving partly written files.
                foreach (XmlTextWriter writer in streamDict.Values)
                {
                    writer.Close();
                }
                if (astraStream != null)
                {
                    astraStream.Close();
                }
            }
        }
        /// <summary>
        /// Case and ordering follow string.Compare with the current culture.
        /// </summary>
        private static int ComparePhoneObj(PhoneBookObj x, PhoneBookObj y)
        {
            return string.Compare(x.FullName.Trim(), y.FullName.Trim());
        }

        /// <summary>
        /// Writes the file &lt;MAC&gt;-directory.xml for the first phone device of an Extension,
        /// only when that device's template file name contains the substring tested below. Its
        /// exceptions reach GeneratePhoneBook's catch and are logged there.
        /// </summary>
        private static void SavePersPhoneBook(string provisioningPath, List<PhoneBookObj> phoneBookList, Encoding enc, DN dn)
        {
            if (dn == null)
            {
                return;
            }

            // only for extensions
            if (!(dn is Extension))
            {
                return;
            }

            Extension ext = (Extension)dn;



            //generate personal phone book for the devices (only for Polycom)
            if (ext.PhoneDevices.Length > 0 && ext.PhoneDevices[0].TemplateFilename.ToLower().Contains("polycom"))
            {
                // For example, a device whose MAC is 0004f2aabbcc gets 0004f2aabbcc-directory.xml.
                string personalPhoneBookFile = Path.Combine(provisioningPath, string.Format("{0}-directory.xml", ext.PhoneDevices[0].MAC));


                PhoneBookEntry[] personalPhoneBookEntries = ext.GetPhoneBookEntries();
                // An existing file is rewritten even when the extension now has no personal
                // entries, so deleted entries also disappear from it.
                if (personalPhoneBookEntries.Length > 0 || File.Exists(personalPhoneBookFile))
                {
                    //if directory must contain global directory
                    Parameter persPhBkOnly = PhoneSystem.Root.GetParameterByName("PERS_PHBK_ONLY");
                    // When PERS_PHBK_ONLY is "1", the tenant-wide entries are dropped and only the
                    // extension's own entries remain.
                    if (persPhBkOnly != null && persPhBkOnly.Value.Equals("1"))
                    {
                        // This clears the caller's list. GeneratePhoneBook calls this last, after
                        // its shared files are written, so those files are unaffected.
                        phoneBookList.Clear();
                    }

                    foreach (PhoneBookEntry phEn in personalPhoneBookEntries)
                    {
                        phoneBookList.Add(new PhoneBookObj(phEn.FirstName, phEn.LastName, phEn.PhoneNumber.Trim(), string.Empty));
                    }
                    phoneBookList.Sort(ComparePhoneObj);


                    // Same element layout as the shared polycomXml file, limited to this list.
                    XmlTextWriter writer = new XmlTextWriter(personalPhoneBookFile, enc);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteComment("$RCSfile: 000000000000-directory~.xml,v $  $Revision: 1.3 $ ");
                    writer.WriteStartElement("directory");
                    writer.WriteStartElement("item_list");
                    int personalCnt = 0;
                    foreach (var phObj in phoneBookList)
                    {
                        personalCnt++;
                        writer.WriteStartElement("item");
                        writer.WriteElementString("ln", phObj.LName);
                        writer.WriteElementString("fn", phObj.FName);
                        writer.WriteElementString("ct", phObj.PhoneNo);
                        writer.WriteElementString("rt", "3");
                        writer.WriteElementString("dc", null);
                        writer.WriteElementString("ad", "0");
                        writer.WriteElementString("ar", "0");
                        writer.WriteElementString("bw", "1");
                        writer.WriteElementString("bb", "0");
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();

                    //try to remove empty xml file if there are no personal phonebook entries 
                    try
                    {
                        // The file is written first and then deleted when the list is empty. For
                        // example, with PERS_PHBK_ONLY set to "1" and no personal entries, the old
                        // file is removed.
                        if (phoneBookList.Count == 0)
                        {
                            File.Delete(personalPhoneBookFile);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Appends one contact to every open writer. It expects each writer positioned inside its
        /// root (inside item_list for polycomXml) and the CSV stream open. count is passed by the
        /// caller.
        /// </summary>
        private static void SavePhoneBookEntry(Dictionary<string, XmlTextWriter> streamDict, StreamWriter astraStream, PhoneBookObj phObj, int count)
        {
            // Writes "First Last,Number". The space is written even when a part is empty, so ""
            // and "Lee" give " Lee,100".
            astraStream.WriteLine(phObj.FName + " " + phObj.LName + "," + phObj.PhoneNo);

            //grandStream
            streamDict["grandStreamXml"].WriteStartElement("Contact");
            streamDict["grandStreamXml"].WriteElementString("LastName", phObj.LName);
            streamDict["grandStreamXml"].WriteElementString("FirstName", phObj.FName);

            streamDict["grandStreamXml"].WriteStartElement("Phone");
            streamDict["grandStreamXml"].WriteElementString("phonenumber", phObj.PhoneNo);
            streamDict["grandStreamXml"].WriteElementString("accountindex", "0");
            streamDict["grandStreamXml"].WriteEndElement();
            streamDict["grandStreamXml"].WriteEndElement();

            //snom
            streamDict["snomXml"].WriteStartElement("item");
            streamDict["snomXml"].WriteAttributeString("context", "active");
            streamDict["snomXml"].WriteAttributeString("type", "colleagues");
            // The snomXml, yealinkXml and ciscoXml names are "Last First", with a space only when
            // both parts are non-empty. tcxPhone uses FullName, which puts the first name first.
            if (phObj.LName != string.Empty && phObj.FName != string.Empty)
            {
                streamDict["snomXml"].WriteElementString("name", phObj.LName + " " + phObj.FName);
            }
            else
            {
                streamDict["snomXml"].WriteElementString("name", phObj.LName + phObj.FName);
            }
            streamDict["snomXml"].WriteElementString("number", phObj.PhoneNo);

            // Writes an empty search element inside each snomXml item.
            streamDict["snomXml"].WriteStartElement("search");
            streamDict["snomXml"].WriteEndElement();

            streamDict["snomXml"].WriteEndElement();
            //snomend

            //polycom
            streamDict["polycomXml"].WriteStartElement("item");
            streamDict["polycomXml"].WriteElementString("ln", phObj.LName);
            streamDict["polycomXml"].WriteElementString("fn", phObj.FName);
            streamDict["polycomXml"].WriteElementString("ct", phObj.PhoneNo);
            streamDict["polycomXml"].WriteElementString("rt", "3");
            // A null value makes WriteElementString write an empty dc element.
            streamDict["polycomXml"].WriteElementString("dc", null);
            streamDict["polycomXml"].WriteElementString("ad", "0");
            streamDict["polycomXml"].WriteElementString("ar", "0");
            streamDict["polycomXml"].WriteElementString("bw", "1");
            streamDict["polycomXml"].WriteElementString("bb", "0");
            streamDict["polycomXml"].WriteEndElement();
            //polycomend

            streamDict["ciscoXml"].WriteStartElement("DirectoryEntry");

            // The ciscoXml DirectoryEntry opened above stays open while both names are written,
            // then closes after its Telephone element.
            streamDict["yealinkXml"].WriteStartElement("DirectoryEntry");
            if (phObj.LName != string.Empty && phObj.FName != string.Empty)
            {
                streamDict["yealinkXml"].WriteElementString("Name", phObj.LName + " " + phObj.FName);
                streamDict["ciscoXml"].WriteElementString("Name", phObj.LName + " " + phObj.FName);
            }
            else
            {
                streamDict["yealinkXml"].WriteElementString("Name", phObj.LName + phObj.FName);
                streamDict["ciscoXml"].WriteElementString("Name", phObj.LName + phObj.FName);
            }
            streamDict["yealinkXml"].WriteElementString("Telephone", phObj.PhoneNo);
            streamDict["yealinkXml"].WriteEndElement();

            streamDict["ciscoXml"].WriteElementString("Telephone", phObj.PhoneNo);
            streamDict["ciscoXml"].WriteEndElement();

            streamDict["tcxPhone"].WriteStartElement("contact");
            streamDict["tcxPhone"].WriteElementString("Number", phObj.PhoneNo);
            // DisplayName is FullName, and eMail is empty for entries that came from phone books.
            streamDict["tcxPhone"].WriteElementString("DisplayName", phObj.FullName);
            streamDict["tcxPhone"].WriteElementString("FirstName", phObj.FName);
            streamDict["tcxPhone"].WriteElementString("LastName", phObj.LName);
            streamDict["tcxPhone"].WriteElementString("eMail", phObj.Email);
            streamDict["tcxPhone"].WriteElementString("PictureURL", string.Empty);
            streamDict["tcxPhone"].WriteEndElement();
        }
        #endregion
    }
}
