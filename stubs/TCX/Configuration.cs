// Stand-in for the phone system's configuration API (TCX.Configuration), written for this project
// from what its callers use: plain objects loaded from one XML data file and written back on
// Save(), which also raises Updated / Inserted. What only the phone system itself does (a voicemail
// arriving, a call answered or ended) is delivered through PhoneSystem.RaiseEvent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace TCX.Configuration
{
    public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string entityName, object confObject)
        {
            EntityName = entityName;
            ConfObject = confObject;
        }

        public string EntityName { get; private set; }

        public object ConfObject { get; private set; }
    }

    public enum ParameterType
    {
        String,
        TypeString = String
    }

    /// <summary>
    /// Available and LoggedOff are one value: a room that is not in DND
    /// </summary>
    public enum UserStatusType
    {
        LoggedOff,
        Available = LoggedOff,
        LoggedOn
    }

    public enum PropertyType
    {
        String
    }

    public enum VMEmailOptionsType
    {
        NoVMByEmail,
        Attachment
    }

    public enum ConnectionStatus
    {
        Connected
    }

    [XmlRoot("PhoneSystem")]
    public class PhoneSystem
    {
        private static PhoneSystem _root;
        private static string _dataFile;
        private static readonly object _lock = new object();

        public static string ApplicationName;
        public static int CfgServerPort;
        public static string CfgServerUser;
        public static string CfgServerPassword;

        public List<Parameter> Parameters = new List<Parameter>();
        public List<Tenant> Tenants = new List<Tenant>();
        public List<Extension> Extensions = new List<Extension>();
        public List<Group> Groups = new List<Group>();

        public event NotificationEventHandler Updated;
        public event NotificationEventHandler Inserted;
        public event NotificationEventHandler Deleted;

        /// <summary>
        /// The data file; by default Data/PhoneSystem.xml under the install folder named by the
        /// registry value AppPath. Setting it drops the loaded data.
        /// </summary>
        public static string DataFile
        {
            get
            {
                if (_dataFile == null)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(IntPtr.Size == 4 ? @"SOFTWARE\3CX\PhoneSystem" : @"SOFTWARE\Wow6432Node\3CX\PhoneSystem"))
                    {
                        _dataFile = Path.Combine(Path.Combine((string)key.GetValue("AppPath"), "Data"), "PhoneSystem.xml");
                    }
                }
                return _dataFile;
            }
            set
            {
                lock (_lock)
                {
                    _dataFile = value;
                    _root = null;
                }
            }
        }

        /// <summary>
        /// The loaded phone system; throws while the data file cannot be read, as the real API does
        /// while its server does not answer
        /// </summary>
        public static PhoneSystem Root
        {
            get
            {
                lock (_lock)
                {
                    if (_root == null)
                    {
                        using (var stream = File.OpenRead(DataFile))
                        {
                            _root = (PhoneSystem)new XmlSerializer(typeof(PhoneSystem)).Deserialize(stream);
                        }
                    }
                    return _root;
                }
            }
        }

        public bool Connected
        {
            get { return true; }
        }

        public Parameter GetParameterByName(string name)
        {
            return Parameters.Find(p => p.Name == name);
        }

        public Extension[] GetExtensions()
        {
            return Extensions.ToArray();
        }

        public Group[] GetExtensionGroups()
        {
            return Groups.ToArray();
        }

        /// <summary>
        /// A new parameter; it joins the data on its Save()
        /// </summary>
        public Parameter CreateParameter()
        {
            return new Parameter();
        }

        public Tenant[] GetTenants()
        {
            return Tenants.ToArray();
        }

        /// <summary>
        /// Adds the object to its list when it is new, writes the data file back and raises
        /// Inserted for a new object, Updated otherwise
        /// </summary>
        internal void Save<T>(List<T> list, T confObject, string entityName)
        {
            bool inserted = !list.Contains(confObject);
            if (inserted)
            {
                list.Add(confObject);
            }
            lock (_lock)
            {
                string tmp = DataFile + ".tmp";
                using (var stream = File.Create(tmp))
                {
                    new XmlSerializer(typeof(PhoneSystem)).Serialize(stream, this);
                }
                File.Copy(tmp, DataFile, true);
                File.Delete(tmp);
            }
            RaiseEvent(inserted ? "Inserted" : "Updated", entityName, confObject);
        }

        /// <summary>
        /// Raises Updated, Inserted or Deleted (by name) as the phone system does when something
        /// happens on its side, such as a voicemail arriving ("VMBOXINFO") or a call changing state
        /// </summary>
        public void RaiseEvent(string eventName, string entityName, object confObject)
        {
            NotificationEventHandler handler = eventName == "Inserted" ? Inserted : eventName == "Deleted" ? Deleted : Updated;
            if (handler != null)
            {
                handler(this, new NotificationEventArgs(entityName, confObject));
            }
        }
    }

    public class Parameter
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value = string.Empty;
        [XmlAttribute]
        public string Description = string.Empty;
        [XmlAttribute]
        public ParameterType Type;

        public void Save()
        {
            PhoneSystem.Root.Save(PhoneSystem.Root.Parameters, this, "PARAMETER");
        }
    }

    public class Tenant
    {
        [XmlAttribute]
        public string Name;
        public List<IVR> IVRs = new List<IVR>();
        public List<PhoneBookEntry> PhoneBook = new List<PhoneBookEntry>();

        public IVR[] GetIVRs()
        {
            return IVRs.ToArray();
        }

        public Extension[] GetExtensions()
        {
            return PhoneSystem.Root.GetExtensions();
        }

        public PhoneBookEntry[] GetPhoneBookEntries()
        {
            return PhoneBook.ToArray();
        }
    }

    public class Group
    {
        [XmlAttribute]
        public string Name;
    }

    public class PhoneBookEntry
    {
        [XmlAttribute]
        public string FirstName = string.Empty;
        [XmlAttribute]
        public string LastName = string.Empty;
        [XmlAttribute]
        public string PhoneNumber = string.Empty;
    }

    [XmlInclude(typeof(Extension)), XmlInclude(typeof(IVR)), XmlInclude(typeof(ExternalLine))]
    public abstract class DN
    {
        [XmlAttribute]
        public string Number;
        public List<DNProperty> Properties = new List<DNProperty>();

        public DNProperty GetPropertyByName(string name)
        {
            DNProperty property = Properties.Find(p => p.Name == name);
            if (property != null)
            {
                property.Owner = this;
            }
            return property;
        }

        public DNProperty CreateProperty()
        {
            return new DNProperty { Owner = this };
        }
    }

    public class IVR : DN
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string PromptFilename = string.Empty;


        public void Save()
        {
            PhoneSystem.Root.Save(PhoneSystem.Root.Tenants.Find(t => t.IVRs.Contains(this)).IVRs, this, "DN");
        }

        /// <summary>
        /// The object is the loaded data itself, so there is nothing newer to read
        /// </summary>
        public void Refresh()
        {
        }
    }

    public class ExternalLine : DN
    {
    }

    public class VMBInformation
    {
        public VMBInformation()
        {
        }

        public VMBInformation(int total, int newCount)
        {
            Total = total;
            New = newCount;
        }

        [XmlAttribute]
        public int Total;
        [XmlAttribute]
        public int New;
    }

    public class FwdProfile
    {
        [XmlAttribute]
        public string Name;
    }

    public class PhoneDevice
    {
        /// <summary>
        /// Matches a dotted IPv4 address
        /// </summary>
        public const string RegexIP = @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$";

        [XmlAttribute]
        public string MAC;
        [XmlAttribute]
        public string TemplateFilename = string.Empty;
    }

    public class DNProperty
    {
        internal DN Owner;

        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Value = string.Empty;
        [XmlAttribute]
        public string Description = string.Empty;
        [XmlAttribute]
        public PropertyType Type;

        public void Save()
        {
            PhoneSystem.Root.Save(Owner.Properties, this, "DNPROP");
        }
    }

    public class Extension : DN
    {
        /// <summary>
        /// Matches an e-mail address such as name@example.com
        /// </summary>
        public const string RegexEmail = @"^[\w.%+-]+@[\w-]+(\.[\w-]+)*\.[A-Za-z]{2,}$";

        [XmlAttribute]
        public string FirstName = string.Empty;
        [XmlAttribute]
        public string LastName = string.Empty;
        [XmlAttribute]
        public string EmailAddress = string.Empty;
        [XmlAttribute]
        public string OutboundCallerID = string.Empty;
        [XmlAttribute]
        public UserStatusType UserStatus;
        [XmlAttribute]
        public bool Internal;
        [XmlAttribute]
        public int NoAnswerTimeout = 20;
        [XmlAttribute]
        public VMEmailOptionsType VMEmailOptions;
        [XmlAttribute]
        public bool VMEnabled;
        [XmlAttribute("CurrentProfile")]
        public string CurrentProfileName;
        public VMBInformation VoiceMailBox = new VMBInformation();
        public Group[] Groups = new Group[0];
        public FwdProfile[] FwdProfiles = new FwdProfile[0];
        public PhoneDevice[] PhoneDevices = new PhoneDevice[0];
        public List<PhoneBookEntry> PhoneBook = new List<PhoneBookEntry>();

        [XmlIgnore]
        public FwdProfile CurrentProfile
        {
            get { return Array.Find(FwdProfiles, p => p.Name == CurrentProfileName); }
            set { CurrentProfileName = value == null ? null : value.Name; }
        }


        public PhoneBookEntry[] GetPhoneBookEntries()
        {
            return PhoneBook.ToArray();
        }

        public void Save()
        {
            PhoneSystem.Root.Save(PhoneSystem.Root.Extensions, this, "DN");
        }
    }

    /// <summary>
    /// A call leg; the phone system reports its changes through PhoneSystem.RaiseEvent
    /// </summary>
    public class ActiveConnection
    {
        public int CallID;
        public DN DN;
        public DN InternalParty;
        public string ExternalParty = string.Empty;
        public ConnectionStatus Status;
        public DateTime LastChangeStatus = DateTime.Now;
    }
}
