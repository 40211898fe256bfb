/*
 * Static helpers and shared state for the hotel service. Install and data folders are located on
 * first use and cached, and ini values are read through the Win32 profile API. From the PBX ini
 * file it builds a PBX connection and a PostgreSQL connection string. It frames UHLL messages
 * between STX and ETX with an XOR checksum, and writes phone book files for several phone makes.
 * Path properties return relative paths that callers combine with AppPath or AppDataPath. The
 * static fields are shared by every caller: OpeDBConn must create the single NpgsqlConnection
 * before ExecQuery can run, and ExistGroups stays null until ReloadGroups succeeds once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using TCX.Configuration;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Threading;
using System.Data;
using LoggerNet;
using System.Globalization;
using Npgsql;
using TCX.PBXAPI;
using System.Text.RegularExpressions;

namespace syleZa
{
    #region Utilities Class
    /// <summary>
    /// Contains utility methods
    /// </summary>
    public static class Utilities
    {
        #region STX,ENQ, ACK , NACK

        /// <summary>
        ///Start of transmission 
        /// </summary>
        public const byte StxValue = 2;
        /// <summary>
        ///End of transmission 
        /// </summary>
        public const byte EtxValue = 3;
        /// <summary>
        ///Enquire message 
        /// </summary>
        public const byte ENQ = 5;
        /// <summary>
        ///Answer message 
        /// </summary>
        public const byte ACK = 6;
        /// <summary>
        ///No answer  
        /// </summary>
        public const byte NACK = 21;

        #endregion

        /// <summary>
        /// Built once, when the class is first initialised, from the IP pattern that the PBX
        /// library exposes on PhoneDevice, so every caller reuses this one Regex instance.
        /// </summary>
        public static Regex IPValidatorRegex = new Regex(PhoneDevice.RegexIP);

        /// <summary>
        /// Gets or sets the pbx owner
        /// </summary>
        public static int CurrentTenant
        {
            // Backed by a static field that starts at 0 and is shared by every caller; the setter
            // stores any value without checking it.
            get { return _currentTenant; }
            set { _currentTenant = value; }
        }

        /// <summary>
        /// Cache for AppPath; the empty string means the registry has not been read yet.
        /// </summary>
        private static string appPath = string.Empty;

        /// <summary>
        /// Cache for AppDataPath; the empty string means the path has not been built yet.
        /// </summary>
        private static string _appDataPath = string.Empty;

        private static int _currentTenant = 0;

        /// <summary>
        /// Gets pbx installation folder from registry. 
        /// </summary>
        public static string AppPath
        {
            get
            {
                // The registry is read only while the cache is empty, so once a non-empty value
                // has been found, later calls return it without opening the key again.
                if (appPath == string.Empty)
                {
                    RegistryKey rk;
                    // IntPtr.Size is 4 in a 32-bit process. A 64-bit process reads the Wow6432Node
                    // branch instead, which holds the registry view written by 32-bit programs.
                    if (IntPtr.Size == 4)                 // 32-bit machine
                    {
                        rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\3CX\\PhoneSystem", false);
                    }
                    else                                  // 64-bit machine
                    {
                        rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\3CX\\PhoneSystem", false);
                    }
                    // The AppPath value is the PBX install folder; relative paths such as
                    // MainIniFile are combined under it.
                    appPath = (string)rk.GetValue("AppPath");
                    return appPath;
                }
                else
                {
                    return appPath;
                }
            }
        }

        /// <summary>
        /// Gets all users app data folder
        /// </summary>
        public static string DataFolder
        {
            // CommonApplicationData is the machine-wide folder shared by all user accounts, so the
            // same path is returned whichever account the service runs under.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        /// <summary>
        ///  Gets hotel service data folder
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (Utilities._appDataPath == string.Empty)
                {
                    // Built only on first use, from DataFolder plus "Hotelmodule"; ReloadGroups
                    // reads ConfFile below this folder.
                    Utilities._appDataPath = Path.Combine(DataFolder, "Hotelmodule");
                }

                return Utilities._appDataPath;
            }
        }

        /// <summary>
        /// Gets recordings data folder
        /// </summary>
        public static string RecordingFolder
        {
            // This property and the folder and file properties that follow return fixed relative
            // paths, so they only point at a real location once joined to a base folder.
            get { return @"3cx\Data\Recordings"; }
        }

        /// <summary>
        /// Gets voice mail data folder
        /// </summary>
        public static string VoiceMailData
        {
            get { return @"3CX\Data\Ivr\Voicemail\Data"; }
        }

        /// <summary>
        /// Gets voice mail boxes storing folder
        /// </summary>
        public static string VoiceMail
        {
            get { return @"3CX\Data\Ivr\Voicemail\Extensions"; }

        }

        /// <summary>
        /// Gets main pbx ini file
        /// </summary>
        public static string MainIniFile
        {
            // CreatePbxConn combines this with AppPath; GetConnStr builds the same path from its
            // own literal.
            get { return @"Bin\3CXPhoneSystem.ini"; }
        }

        public static string WakeupCallsPath
        {
            get { return @"Data\WakeupCalls\Wakeup_Calls.xml"; }
        }

        /// <summary>
        /// Gets the 3CXConfFile path
        /// </summary>
        public static string ConfFile
        {
            // Uses forward slashes, unlike most of these paths; Path.Combine and the Windows file
            // APIs accept either separator.
            get { return @"Bin/3CXHotelConfFile.xml"; }
        }

        /// <summary>
        /// Gets the license file path
        /// </summary>
        public static string LicPath
        {
            get { return @"Bin/License/3CXHotelLicense.bin"; }
        }

        /// <summary>
        /// Gets the service log folder
        /// </summary>
        public static string LogPath
        {
            get { return @"Data\Logs"; }
        }

        /// <summary>
        /// Gets the minibar log file path
        /// </summary>
        public static string MinibarLogPath
        {
            get { return @"Data\Logs\Minibar.log"; }
        }

        /// <summary>
        /// Gets the call charge log file path
        /// </summary>
        public static string CallChargeLogPath
        {
            get { return @"Data\Logs\CallCharge.log"; }
        }

        /// <summary>
        /// Specifies the max size of the minibar log file
        /// </summary>
        public static int MaxMinibarLogSize = 20971520; // 20 MB

        /// <summary>
        /// Specifies the max size of the call charge log file
        /// </summary>
        public static int MaxCallChargeLogSize = 20971520; //  20 MB

        public static bool HasToRequestDbSwapOnStartUp = false;

        /// <summary>
        /// Built once from eleven SupportedMess codes. Because it is a public List, other code can
        /// add or remove codes at run time.
        /// </summary>
        public static List<int> SupportedMessList = new List<int>(new int[] { SupportedMess.CheckInRoom, SupportedMess.CheckOutRoom, SupportedMess.MaidCode, SupportedMess.RoomMove, SupportedMess.DND, SupportedMess.RqMessCount, SupportedMess.GuestMessStat, SupportedMess.NewMessNotif, SupportedMess.ACKMess, SupportedMess.NACKMess, SupportedMess.RestrictPhone });

        /// <summary>
        /// Flattens the fias object as a bytearray
        /// </summary>
        /// <param name="uhllObj">Fias object</param>
        /// <returns>Byte array</returns>
        public static byte[] FlattenUhlData(UHLLObj uhllObj)
        {
            string output = string.Empty;

            // The header is five zero-padded fixed-width fields: messType in 2 digits, dmm in 3, a
            // constant "00", transaction in 4 and seqNo in 4. It is therefore never shorter than
            // 15 characters, which keeps uhlData[0] below in range. PadLeft never truncates, so a
            // longer value widens its field. Example: messType 1, dmm "5", transaction 12 and
            // seqNo 3 give "010050000120003".
            output += uhllObj.messType.ToString().PadLeft(2,'0') + uhllObj.dmm.PadLeft(3,'0')
              + string.Empty.PadLeft(2,'0') + uhllObj.transaction.ToString().PadLeft(4,'0') + uhllObj.seqNo.ToString().PadLeft(4,'0');
           
            foreach (UhllMess mess in uhllObj.messageList)
            {
                // Each field adds dfID as 3 digits, then the UTF-8 byte count of data as 3 digits,
                // then the data itself. The count is in bytes, not characters, so "é" counts as 2.
                // Example: dfID 7 with data "101" gives "007003101".
                output += mess.dfID.ToString().PadLeft(3,'0')
                    + System.Text.Encoding.UTF8.GetBytes(mess.data).Length.ToString().PadLeft(3,'0')
                    + mess.data;
            }

            // The whole text is encoded once as UTF-8. The frame is STX, these bytes, ETX and the
            // checksum, hence the 3 extra bytes allocated below.
            byte[] uhlData = System.Text.Encoding.UTF8.GetBytes(output);

            byte[] returnData = new byte[uhlData.Length + 3];

            returnData[0] = Utilities.StxValue;
            returnData[1] = uhlData[0];

            //Estimating the checksum
            byte checkSum = returnData[1];

            // Copies uhlData[1..n-1] into returnData[2..n], XOR-ing each byte into a checksum
            // seeded with the first data byte; STX itself is never part of the checksum.
            for (int i = 2; i <= uhlData.Length; i++)
            {
                returnData[i] = uhlData[i - 1]; 
                checkSum = (byte)(checkSum ^ returnData[i]);
            }

            // ETX is folded in last, so the checksum is the XOR of every data byte and ETX.
            // Example: data "AB" (0x41, 0x42) gives 0x41^0x42^0x03 = 0x00, so the frame is 02 41
            // 42 03 00.
            checkSum = (byte)(checkSum ^ Utilities.EtxValue);

            returnData[returnData.Length - 2] = Utilities.EtxValue;
            returnData[returnData.Length - 1] = checkSum;
            
            return returnData;
        }

        /// <summary>
        /// Converts the a string into corresponding int; returns int.MinValue for an empty string and 0 for an invalid value
        /// </summary>
        public static int StringToInt(string str)
        {
            // Only the exact empty string yields Int32.MinValue. A null fails inside Trim, and
            // whitespace-only text trims to empty and fails Parse; both end in the catch and
            // return 0.
            if (str == string.Empty)
            {
                return Int32.MinValue;
            }

            int output = Int32.MinValue;

            try
            {
                // Surrounding spaces are trimmed, so " 42 " gives 42. Non-numeric text, or a value
                // outside the Int32 range such as "3000000000", throws and yields 0.
                output = Int32.Parse(str.Trim());
            }
            catch (Exception)
            {
                return 0;
            }

            return output;
        }

        /// <summary>
        /// Reads a string value from pbx ini file
        /// </summary>
        /// <param name="Section">Ini section name</param>
        /// <param name="KeyName">Ini key name</param>
        /// <param name="FileName">Ini file path</param>
        /// <returns>Key value</returns>
        public static string GetKeyValue(string Section, string KeyName, string FileName)
        {
            try
            {
                //StringBuilder to store output
                StringBuilder RetVal = new StringBuilder(255);
                // The Win32 call fills RetVal with at most 254 characters plus a terminator, so
                // longer values are cut short. A missing file, section or key yields the empty
                // default, which callers test with IsNullOrEmpty.
                GetKeyValueA(Section, KeyName, string.Empty, RetVal, 255, FileName);
                return RetVal.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates instance of PBX connection object with pbx configuration parameters
        /// </summary>
        /// <returns>PBX connection instance</returns>
        public static PBXConnection CreatePbxConn()
        {
            //Setting the pbx configuration parameters
            string iniFilePath = Path.Combine (AppPath, Utilities.MainIniFile);
           
            // Defaults used when the ini file lacks a key or leaves it empty: local host, port
            // 5482, and an empty user and password. Each ini key read below overrides only its own
            // value.
            string user = string.Empty;
            string password = string.Empty;
            string host = "127.0.0.1";
            int port = 5482;

            string temp = string.Empty;

            temp = Utilities.GetKeyValue("General", "PBXUser", iniFilePath);
            if (!String.IsNullOrEmpty(temp))
            {
                user = temp;
            }

            temp = Utilities.GetKeyValue("General", "PBXPass", iniFilePath);
            if (!String.IsNullOrEmpty(temp))
            {
                password = temp;
            }

            temp = Utilities.GetKeyValue("General", "CMHost", iniFilePath);
            if (!String.IsNullOrEmpty(temp))
            {
                host = temp;
            }

            temp = Utilities.GetKeyValue("General", "CMPort", iniFilePath);
            if (!String.IsNullOrEmpty(temp))
            {
                Int32.TryParse(temp, out port);
            }

            return new PBXConnection(host, port, user, password);
        }

        /// <summary>
        /// Checks if the given string is a valid port value
        /// </summary>
        /// <param name="str">Input string value</param>
        /// <returns>True on valid false otherwise</returns>
        public static bool IsValidPort(string str)
        {
            // Examples: "80" passes; "0", "70000", "abc" (which StringToInt turns into 0) and ""
            // all fail.
            int resultValue = Utilities.StringToInt(str);

            // Accepts 1..65535; the int.MinValue empty marker is rejected.
            if (resultValue > 0 && resultValue <= 65535)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null until ReloadGroups first succeeds. The public setter lets other code replace the
        /// whole list.
        /// </summary>
        private static List<string> _existGroups;
        /// <summary>
        /// Gets or sets  current exist groups in pbx
        /// </summary>
        public static List<string> ExistGroups
        {
            set { _existGroups = value; }
            get { return _existGroups; }
        }

        /// <summary>
        /// Reloads the groups
        /// </summary>
        public static void ReloadGroups()
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                // The file is opened with ReadWrite sharing, so reading does not fail while
                // another process has it open for writing. The stream is closed before the groups
                // are parsed.
                using (FileStream _filestream = File.Open(
                    Path.Combine(AppDataPath, Utilities.ConfFile), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    doc.Load(_filestream);
                }

                XmlNode groupsNode = doc.SelectSingleNode("appSettings/GROUPS");

                string[] groups;

                // A missing GROUPS node produces an empty list rather than keeping the previous
                // groups.
                if (groupsNode == null)
                {
                    groups = new string[0];
                }
                else
                {
                    string retGroups = groupsNode.InnerText;

                    // Splits on commas without trimming and drops empty entries: "A,,B" gives [A,
                    // B], but "A, B" keeps " B" with its leading space.
                    groups = retGroups.Split(
                        new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }

                ExistGroups = new List<string>(groups);
                // Only the first "MANAGEMENT" is removed, and the replacement is appended at the
                // end, so [MANAGEMENT, A] becomes [A, __MANAGEMENT__].
                if (ExistGroups.Contains("MANAGEMENT"))
                {
                    ExistGroups.Remove("MANAGEMENT");
                    ExistGroups.Add("__MANAGEMENT__");
                }
            }
            catch (Exception ex)
            {
                // Failures happen while the file is being opened, loaded or parsed, which is
                // before ExistGroups is assigned, so the previous list (or null) stays in place.
                Log.Error("Error when readin the groups changes async");
                Log.Exception(ex);               
            }
        }
        private static CultureInfo enCulture = null;
        public static System.Globalization.CultureInfo EnCulture
        {
            get
            {
                // Created on the first read of EnCulture and reused after that.
                if (enCulture == null)
                {
                    enCulture = CultureInfo.CreateSpecificCulture("en-US");
                }
                return enCulture;
            }
        }

        /// <summary>
        /// One connection shared by ExecQuery, OpeDBConn and CloseDBConn; it is null until
        /// OpeDBConn runs.
        /// </summary>
        private static NpgsqlConnection DBConn = null;

        /// <summary>
        /// Returns the data from database.
        /// </summary>
        public static System.Data.DataSet ExecQuery(string query)
        {
            DataSet output = null;
            try
            {
                // Switches the calling thread to en-US, and the setting stays on that thread after
                // the query returns.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // Reopens the shared connection if it was closed. DBConn must already exist from
                // OpeDBConn; otherwise this line throws, and the exception reaches the caller.
                if (DBConn.State != ConnectionState.Open)
                {
                    DBConn.Open();
                }

                output = new DataSet();
                // The adapter uses the shared connection and runs the query text exactly as given;
                // Fill loads every result set it returns into the DataSet.
                NpgsqlDataAdapter ad = new NpgsqlDataAdapter(query, DBConn);
                ad.Fill(output);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return output;
        }

        /// <summary>
        /// Creates the database connection
        /// </summary>
        public static void OpeDBConn()
        {
            try
            {
                // Created once from GetConnStr; later calls reuse the same object and only reopen
                // it. Errors are logged and swallowed, so the caller cannot tell from the call
                // whether the connection is open.
                if (DBConn == null)
                {
                    DBConn = new NpgsqlConnection(GetConnStr());
                }
                if (DBConn.State != ConnectionState.Open)
                {
                    DBConn.Open();
                }
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while opening the database connection");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Closes the database connection
        /// </summary>
        public static void CloseDBConn()
        {
            try
            {
                // Closes the connection but keeps the object, so a later OpeDBConn or ExecQuery
                // reopens the same connection.
                if (DBConn != null && DBConn.State == ConnectionState.Open)
                {
                    DBConn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while closing the database connection");
                Log.Exception(ex);
            }
        }

        public static string GetConnStr()
        {
            string iniPath = Path.Combine(AppPath, @"Bin\3CXPhoneSystem.ini");
            // Reads five ConfService keys from the PBX ini file into a string like "Server=h;
            // Port=p; User Id=u; Password=w; Database=d;". A missing key leaves its value empty.
            return "Server=" + GetKeyValue("ConfService", "DBHost", iniPath) + "; Port=" +
                GetKeyValue("ConfService", "DBPort", iniPath) + "; User Id=" + GetKeyValue("ConfService", "dbUser", iniPath) + "; Password="
                + GetKeyValue("ConfService", "dbPassword", iniPath) + "; Database=" + GetKeyValue("ConfService", "DBName", iniPath) + ";";
        }

        /// <summary>
        /// Fills the provisioning folder with phone book csv file
        /// </summary>
        internal static void GeneratePhoneBook(DN dn)
        {
            StreamWriter astraStream = null;
            // Writers are created inside the try and tracked here, so the finally block can close
            // whichever ones were opened even if a later step throws.
            Dictionary<string, XmlTextWriter> streamDict = new Dictionary<string, XmlTextWriter>();
            try
            {
                // Only the first tenant's extensions and phone book are used; with no tenant, no
                // file is touched.
                if (PhoneSystem.Root.GetTenants().Length == 0)
                    return;

                Tenant tenant = PhoneSystem.Root.GetTenants()[0];

                System.Text.Encoding enc = new UTF8Encoding();

                string provisioningPath = Path.Combine(DataFolder, @"3CX\Data\Http\Interface\provisioning");
                // These constructors overwrite any existing file, so each run rebuilds every
                // directory file from scratch.
                astraStream =
                    new StreamWriter(Path.Combine(provisioningPath, @"aastra_phonebook.csv"));

                streamDict["grandStreamXml"] = new XmlTextWriter(
                Path.Combine(provisioningPath, @"gs_phonebook.xml"), enc);
                streamDict["snomXml"] = new XmlTextWriter(
                    Path.Combine(provisioningPath, @"snom_phonebook.xml"), enc);
                streamDict["polycomXml"] = new XmlTextWriter(
                    Path.Combine(provisioningPath, @"000000000000-directory.xml"), enc);
                streamDict["yealinkXml"] = new XmlTextWriter(
                    Path.Combine(provisioningPath, @"yealink_phonebook.xml"), enc);
                streamDict["ciscoXml"] = new XmlTextWriter(
                    Path.Combine(provisioningPath, @"cisco_phonebook.xml"), enc);

                streamDict["tcxPhone"] = new XmlTextWriter(
                   Path.Combine(provisioningPath, @"3CXPhone-directory.xml"), enc);

                // Each writer gets its XML declaration and root element here. Polycom also opens
                // item_list inside directory, which is why it needs one extra WriteEndElement
                // after the entries.
                streamDict["polycomXml"].Formatting = Formatting.Indented;
                streamDict["polycomXml"].WriteStartDocument();
                streamDict["polycomXml"].WriteComment("$RCSfile: 000000000000-directory~.xml,v $  $Revision: 1.3 $ ");
                streamDict["polycomXml"].WriteStartElement("directory");
                streamDict["polycomXml"].WriteStartElement("item_list");
                //Grandstream
                streamDict["grandStreamXml"].Formatting = Formatting.Indented;
                streamDict["grandStreamXml"].WriteStartDocument();
                streamDict["grandStreamXml"].WriteStartElement("AddressBook");
                //snom
                streamDict["snomXml"].Formatting = Formatting.Indented;
                streamDict["snomXml"].WriteStartDocument();
                streamDict["snomXml"].WriteStartElement("tbook");

                streamDict["yealinkXml"].Formatting = Formatting.Indented;
                streamDict["yealinkXml"].WriteStartDocument();
                streamDict["yealinkXml"].WriteStartElement("XXXIPPhoneDirectory");
                streamDict["yealinkXml"].WriteAttributeString("clearlight", "true");
                streamDict["yealinkXml"].WriteElementString("Title", "Phonelist");
                streamDict["yealinkXml"].WriteElementString("Prompt", "Prompt");
                
                streamDict["ciscoXml"].Formatting = Formatting.Indented;
                streamDict["ciscoXml"].WriteStartDocument();
                streamDict["ciscoXml"].WriteStartElement("CiscoIPPhoneDirectory");

                streamDict["tcxPhone"].Formatting = Formatting.Indented;
                streamDict["tcxPhone"].WriteStartDocument();
                streamDict["tcxPhone"].WriteStartElement("tbook");
                
                Extension[] exts = tenant.GetExtensions();

                int count = 0;

                List<PhoneBookObj> phoneList = new List<PhoneBookObj>();

                foreach (Extension ext in exts)
                {
                    // Extensions whose first and last names are both blank are left out. Phone
                    // book entries below get no such filter and carry an empty email.
                    if (ext.FirstName.Trim() == String.Empty && ext.LastName.Trim() == String.Empty)
                        continue;
                    
                    phoneList.Add(new PhoneBookObj(ext.FirstName, ext.LastName, ext.Number, ext.EmailAddress));
                }

                PhoneBookEntry[] phoneBookEntries = tenant.GetPhoneBookEntries();

                foreach (PhoneBookEntry ph in phoneBookEntries)
                {
                    phoneList.Add(new PhoneBookObj(ph.FirstName, ph.LastName, ph.PhoneNumber.Trim(), String.Empty));
                }

                // Sorting by FullName before writing makes every file list the same entries in the
                // same order.
                phoneList.Sort(ComparePhoneObj);

                foreach (PhoneBookObj ph in phoneList)
                {
                    SavePhoneBookEntry(streamDict, astraStream, ph, ++count);
                }

                // Closes Polycom's item_list. The loop then closes each writer's root element and
                // its file.
                streamDict["polycomXml"].WriteEndElement(); // item_lis

                foreach (KeyValuePair<string, XmlTextWriter> kv in streamDict)
                {
                    kv.Value.WriteEndElement();
                    kv.Value.Close();
                }
                astraStream.Flush();
                astraStream.Close();

                // Runs only after the shared files are closed, so any clearing or adding it does
                // to phoneList cannot change them.
                SavePersPhoneBook(provisioningPath, phoneList, enc, dn);
            }
            catch (Exception ex)
            {
                Log.Error("An error occurred while writing the phone book directory");
                Log.Exception(ex);               
            }
            finally
            {
                // Closing an already closed writer again has no effect; this covers writers left
                // open when an exception skipped the normal close.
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

        static int ComparePhoneObj(PhoneBookObj x, PhoneBookObj y)
        {
            // Trims both names and compares them culture-sensitively, so "Ann Lee" sorts before
            // "Bob".
            return String.Compare(x.FullName.Trim(), y.FullName.Trim());
        }

        /// <summary>
        /// Encapsulates properties of a phone book entry
        /// </summary>
        public class PhoneBookObj
        {
            public string FName;
            public string LName;
            public string PhoneNo;
            /// <summary>
            /// FullName joins the names with a space only when both are non-empty: ("Ann", "Lee")
            /// gives "Ann Lee", while ("", "Lee") gives "Lee".
            /// </summary>
            public string FullName;
            public string Email;
            public PhoneBookObj(string fName, string lName, string phoneNo, string eMail)
            {
                FName = fName;
                LName = lName;
                PhoneNo = phoneNo;
                // A null email would throw here, so callers pass String.Empty when there is none.
                Email = eMail.Trim();
                if (FName != string.Empty && LName != string.Empty)
                    FullName = string.Format("{0} {1}", FName, LName);
                else
                    FullName = string.Format("{0}{1}", FName, LName);
            }
        }

        /// <summary>
        /// Saves all phonebook entries related to the provided dn
        /// </summary>
        private static void SavePersPhoneBook(string provisioningPath, List<PhoneBookObj> phoneBookList, System.Text.Encoding enc, DN dn)
        {
            // Only Extension objects get a personal file; null or any other DN type returns
            // without writing anything.
            if (dn == null || !(dn is Extension)) return;
            Extension ext = (Extension)dn;
            // Acts only when the first phone device's template filename contains "polycom", in any
            // letter case.
            if (ext.PhoneDevices.Length > 0 && ext.PhoneDevices[0].TemplateFilename.ToLower().Contains("polycom"))
            {
                // The file is named after the phone's MAC, for example "<MAC>-directory.xml", so
                // each phone gets its own directory.
                string path = Path.Combine(provisioningPath, string.Format("{0}-directory.xml", ext.PhoneDevices[0].MAC));

                // Runs when the extension has personal entries or a file from an earlier run
                // exists, so removing every personal entry still rewrites or deletes that file.
                if (ext.GetPhoneBookEntries().Length > 0 || File.Exists(path))
                {
                    Parameter pers_phbk_only = PhoneSystem.Root.GetParameterByName("PERS_PHBK_ONLY");
                    // When PERS_PHBK_ONLY is "1", the shared entries are dropped and the file
                    // lists only the extension's own entries.
                    if (pers_phbk_only != null && pers_phbk_only.Value.Equals("1"))
                    {
                        phoneBookList.Clear();
                    }

                    foreach (PhoneBookEntry ph in ext.GetPhoneBookEntries())
                    {
                        phoneBookList.Add(new PhoneBookObj(ph.FirstName, ph.LastName, ph.PhoneNumber.Trim(), String.Empty));
                    }
                    phoneBookList.Sort(ComparePhoneObj);

                    // Overwrites any existing file and uses the same item layout as polycomXml in
                    // SavePhoneBookEntry.
                    XmlTextWriter writer = new XmlTextWriter(path, enc);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteComment("$RCSfile: 000000000000-directory~.xml,v $  $Revision: 1.3 $ ");
                    writer.WriteStartElement("directory");
                    writer.WriteStartElement("item_list");

                    int count = 0;

                    foreach (PhoneBookObj ph in phoneBookList)
                    {
                        count++;
                        writer.WriteStartElement("item");
                        writer.WriteElementString("ln", ph.LName);
                        writer.WriteElementString("fn", ph.FName);
                        writer.WriteElementString("ct", ph.PhoneNo);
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

                    try
                    {
                        // An empty list means the phone has nothing to show, so the file just
                        // written is removed. Example: PERS_PHBK_ONLY is "1", the extension has no
                        // entries, and an old file exists. Delete errors are ignored.
                        if (phoneBookList.Count == 0)
                        {
                            File.Delete(path);
                        }
                    }
                    catch { }
                }
            }
        }

        static void SavePhoneBookEntry(Dictionary<string, XmlTextWriter> streamDict, StreamWriter astraStream, PhoneBookObj phObj, int count)
        {
            // The CSV line is always "First Last,Number", keeping the space even when one of the
            // names is empty.
            astraStream.WriteLine(phObj.FName + " " + phObj.LName + "," + phObj.PhoneNo);
            streamDict["grandStreamXml"].WriteStartElement("Contact");
            streamDict["grandStreamXml"].WriteElementString("LastName", phObj.LName);
            streamDict["grandStreamXml"].WriteElementString("FirstName", phObj.FName);
            streamDict["grandStreamXml"].WriteStartElement("Phone");
            streamDict["grandStreamXml"].WriteElementString("phonenumber", phObj.PhoneNo);
            streamDict["grandStreamXml"].WriteElementString("accountindex", "0");
            streamDict["grandStreamXml"].WriteEndElement();
            streamDict["grandStreamXml"].WriteEndElement();
            streamDict["snomXml"].WriteStartElement("item");
            streamDict["snomXml"].WriteAttributeString("context", "active");
            streamDict["snomXml"].WriteAttributeString("type", "colleagues");
            // Snom, Yealink and Cisco show the name as "Last First", while the 3CX phone entry
            // uses FullName, "First Last".
            if (phObj.LName != string.Empty && phObj.FName != string.Empty)
            {
                streamDict["snomXml"].WriteElementString("name", phObj.LName + " " + phObj.FName);
            }
            else
            {
                streamDict["snomXml"].WriteElementString("name", phObj.LName + phObj.FName);
            }
            streamDict["snomXml"].WriteElementString("number", phObj.PhoneNo);
            streamDict["snomXml"].WriteStartElement("search");
            streamDict["snomXml"].WriteEndElement();
            streamDict["snomXml"].WriteEndElement();
            streamDict["polycomXml"].WriteStartElement("item");
            streamDict["polycomXml"].WriteElementString("ln", phObj.LName);
            streamDict["polycomXml"].WriteElementString("fn", phObj.FName);
            streamDict["polycomXml"].WriteElementString("ct", phObj.PhoneNo);
            streamDict["polycomXml"].WriteElementString("rt", "3");
            // Passing null to WriteElementString writes an empty dc element.
            streamDict["polycomXml"].WriteElementString("dc", null);
            streamDict["polycomXml"].WriteElementString("ad", "0");
            streamDict["polycomXml"].WriteElementString("ar", "0");
            streamDict["polycomXml"].WriteElementString("bw", "1");
            streamDict["polycomXml"].WriteElementString("bb", "0");
            streamDict["polycomXml"].WriteEndElement();
            //Yealink
            streamDict["ciscoXml"].WriteStartElement("DirectoryEntry");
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
            // tcx phone         
            streamDict["tcxPhone"].WriteStartElement("contact");
            streamDict["tcxPhone"].WriteElementString("Number", phObj.PhoneNo);
            streamDict["tcxPhone"].WriteElementString("DisplayName", phObj.FullName);
            streamDict["tcxPhone"].WriteElementString("FirstName", phObj.FName);
            streamDict["tcxPhone"].WriteElementString("LastName", phObj.LName);
            streamDict["tcxPhone"].WriteElementString("eMail", phObj.Email);
            streamDict["tcxPhone"].WriteElementString("PictureURL", string.Empty);
            streamDict["tcxPhone"].WriteEndElement();
        }

        public static string sVersion = "1.0.";

        #region IniFileMethods

        /// <summary>
        /// The A entry point takes ANSI strings, which matches the default ANSI marshalling of
        /// DllImport; only GetKeyValue calls it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA")]
        private static extern int GetKeyValueA(string strSection, string strKeyName,
            string strNull, StringBuilder RetVal, int nSize, string strFileName);

        #endregion
    }
    #endregion
}
