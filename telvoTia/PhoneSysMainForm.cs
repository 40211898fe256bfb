/*
 * Builds the main web form: a row of buttons swaps pages into the content panel, and two room
 * actions are enabled according to the room chosen in the shown rooms list. On load it reads the
 * licence and the wake-up calls file into WakeUpCallDict. It also hooks phone-system change
 * notifications to refresh the shown rooms and starts a background thread that connects to the
 * service's named pipe. Edited wake-up calls are saved to the shared XML file under a named mutex
 * and then written to that pipe. The service's replies, read on the same pipe, update
 * WakeUpCallDict and rebuild the rooms list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Web.Security;
using System.Xml;
using Gizmox.WebGUI.Forms;
using LoggerNet;
using TCX.Configuration;

namespace telvoTia
{
    /// <summary>
    /// The main form: the pages show in its content panel, and its room actions (check-in,
    /// wake-up calls) follow the room selected in the rooms list.
    /// </summary>
    public class PhoneSysMainForm : BaseForm
    {
        /// <summary>
        /// The service's pipe, as \\.\pipe\name
        /// </summary>
        public static string PipeName = "\\\\.\\pipe\\HotelApp";

        private Panel mainPanel;
        private Panel contentPanel;
        private Button checkInButton;
        private Button wakeupButton;
        /// <summary>
        /// LogOut is attached to its LogOutEvent in OnLoad, and LogOut unregisters it again.
        /// </summary>
        private SessionTimeOut sessionTimeOut;
        /// <summary>
        /// The room the check-in dialog opens for; null whenever no room is selected.
        /// </summary>
        private Extension _selectedExt;
        /// <summary>
        /// Set by ReadPipe only after Connect succeeds; until then it is null, and a send in
        /// wakeupCalls_okBtnClick throws into that method's second catch.
        /// </summary>
        private NamedPipeClientStream _pipe;

        /// <summary>
        /// The pending wake-up calls: room number -> time
        /// </summary>
        public Dictionary<string, DateTime> WakeUpCallDict = new Dictionary<string, DateTime>();

        public PhoneSysMainForm()
        {
            // The pages reach the form as Parent.Parent.Parent: page, content panel, main panel, form.
            mainPanel = new Panel();
            mainPanel.Name = "mainPanel";
            mainPanel.Dock = DockStyle.Fill;
            contentPanel = new Panel();
            contentPanel.Name = "contentPanel";
            contentPanel.Dock = DockStyle.Fill;
            mainPanel.Controls.Add(contentPanel);
            Controls.Add(mainPanel);
            // The rooms views go through ShowRooms so the room actions are switched off; the other
            // buttons show a new page control on each click.
            AddButton("allRoomsButton", "mainform.allrooms", delegate { ShowRooms(NodeType.AllRooms); });
            AddButton("emptyRoomsButton", "mainform.emptyrooms", delegate { ShowRooms(NodeType.EmptyRooms); });
            AddButton("occupiedRoomsButton", "mainform.occupiedrooms", delegate { ShowRooms(NodeType.OccupiedRooms); });
            AddButton("wakeUpCallsButton", "mainform.wakeupcalls", delegate { ShowRooms(NodeType.WakeUpCalls); });
            AddButton("configurationButton", "mainform.configuration", delegate { ShowPage(new Configuration()); });
            AddButton("activationButton", "mainform.activation", delegate { ShowPage(new Activate3Cx()); });
            AddButton("adminCredentialsButton", "mainform.admincred", delegate { ShowPage(new AdminCredentials()); });
            AddButton("minibarLogButton", "mainform.minibarlog", delegate { ShowPage(new LogViewer(Utilities.MinibarLogPath)); });
            AddButton("callChargeLogButton", "mainform.callchargelog", delegate { ShowPage(new LogViewer(Utilities.CallChargeLogPath)); });
            // Kept in fields because ExtSelected and DisableControls switch them; the
            // DisableControls call at the end needs both to exist already.
            checkInButton = AddButton("checkInButton", "checkindlg.title", checkInButton_Click);
            wakeupButton = AddButton("wakeupButton", "wakeupcalls.title", wakeupButton_Click);
            sessionTimeOut = new SessionTimeOut();
            Text = "3CX Interface";
            DisableControls();
        }

        private Button AddButton(string name, string text, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The whole start-up is one try block: if a step fails, for example a missing wake-up
            // file, the later steps (session timer, notifications, pipe thread, first rooms list)
            // are skipped and only a message box appears.
            try
            {
                Utilities.HotelLicenceLoaded = Utilities.HotelLicence.LoadLicenceFile(Path.Combine(Utilities.AppDataPath, Utilities.LicPath));
                // Expects a WakeUpCalls root whose children hold the room in their first attribute
                // and the time as text in yyyy-MM-dd HH:mm, parsed invariantly; a later entry for
                // the same room overwrites an earlier one.
                XmlNode rootNode = LoadWakeUpCalls().SelectSingleNode("WakeUpCalls");
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    if (node.Attributes != null && node.Attributes.Count > 0)
                    {
                        WakeUpCallDict[node.Attributes[0].Value] = DateTime.ParseExact(node.InnerText.Trim(), "yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo);
                    }
                }
                sessionTimeOut.LogOutEvent += LogOut;
                sessionTimeOut.Register();
                // These fire for any configuration object; RefreshRooms passes on only extensions,
                // and only while a rooms list is shown.
                PhoneSystem.Root.Updated += delegate(object sender, NotificationEventArgs args) { RefreshRooms(args, EventType.Update); };
                PhoneSystem.Root.Inserted += delegate(object sender, NotificationEventArgs args) { RefreshRooms(args, EventType.Insert); };
                PhoneSystem.Root.Deleted += delegate(object sender, NotificationEventArgs args) { RefreshRooms(args, EventType.Delete); };
                // Background, so a Connect or Read that never returns does not keep the process
                // alive.
                Thread pipeThread = new Thread(ReadPipe);
                pipeThread.IsBackground = true;
                pipeThread.Start();
                ShowRooms(NodeType.AllRooms);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowPage(Control page)
        {
            Utilities.ControlToPanel(contentPanel, page);
        }

        private void ShowRooms(NodeType dispType)
        {
            // The old selection belonged to the list being replaced, so both room actions are
            // turned off before the new list is shown.
            DisableControls();
            ShowPage(new RoomsCtrl(dispType, this));
        }

        private RoomsCtrl ShownRooms
        {
            // Looks only at the panel's first control; it is null when the panel is empty or holds
            // another page, and callers check for that before refreshing.
            get { return contentPanel.Controls.Count > 0 ? contentPanel.Controls[0] as RoomsCtrl : null; }
        }

        private void RefreshRooms(NotificationEventArgs args, EventType evType)
        {
            Extension ext = args.ConfObject as Extension;
            if (ext != null && ShownRooms != null)
            {
                ShownRooms.RefreshUserControl(ext, evType);
            }
        }

        /// <summary>
        /// The room selected in the rooms list: a free room can be checked in, a room with a
        /// wake-up call has its calls to edit.
        /// </summary>
        public void ExtSelected(Extension ext, bool hasWakeUp)
        {
            _selectedExt = ext;
            // Check-in is offered only for a room not yet checked in, and wake-up editing only
            // when the caller reports a call; a null ext turns both off.
            checkInButton.Enabled = ext != null && !Utilities.IsExtCheckedIn(ext);
            wakeupButton.Enabled = ext != null && hasWakeUp;
        }

        /// <summary>
        /// No room is selected: the room actions are off.
        /// </summary>
        public void DisableControls()
        {
            _selectedExt = null;
            checkInButton.Enabled = false;
            wakeupButton.Enabled = false;
        }

        private void checkInButton_Click(object sender, EventArgs e)
        {
            CheckIn checkIn = new CheckIn(_selectedExt);
            // On OK the shown list redraws that room's row directly, if a rooms list is still
            // shown.
            checkIn.OkBtnClick += delegate(Extension ext)
            {
                if (ShownRooms != null)
                {
                    ShownRooms.RefreshUserControl(ext, EventType.Update);
                }
            };
            checkIn.ShowDialog();
        }

        private void wakeupButton_Click(object sender, EventArgs e)
        {
            // The dialog gets a freshly loaded copy of the file, not WakeUpCallDict, so it edits
            // what is on disk.
            WakeupCalls wakeupCalls = new WakeupCalls(LoadWakeUpCalls());
            wakeupCalls.okBtnClick += wakeupCalls_okBtnClick;
            wakeupCalls.ShowDialog();
        }

        private static XmlDocument LoadWakeUpCalls()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath));
            return doc;
        }

        /// <summary>
        /// Writes the changed and deleted calls to the XML file under the mutex the service uses
        /// for it, and sends them to the service over the pipe.
        /// </summary>
        private void wakeupCalls_okBtnClick(Dictionary<string, DateTime> modifiedItems, Dictionary<string, DateTime> delItems)
        {
            StringBuilder message = new StringBuilder();
            // The mutex is found by name, so it is shared with any process opening the same name.
            // WaitOne returns false after 2 s if another holder keeps it, and the file is then
            // read and saved anyway.
            Mutex fileLockMutex = new Mutex(false, "HotelApp");
            bool locked = false;
            try
            {
                locked = fileLockMutex.WaitOne(2000, false);
                XmlDocument doc = LoadWakeUpCalls();
                XmlNode rootNode = doc.SelectSingleNode("WakeUpCalls");
                foreach (KeyValuePair<string, DateTime> pair in modifiedItems)
                {
                    // Rooms are matched on their value attribute; a room without an element gets a
                    // new one appended to the root.
                    XmlElement node = rootNode.SelectSingleNode(string.Format("Extension[@value='{0}']", pair.Key)) as XmlElement;
                    if (node == null)
                    {
                        node = doc.CreateElement("Extension");
                        node.SetAttribute("value", pair.Key);
                        rootNode.AppendChild(node);
                    }
                    node.InnerText = pair.Value.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo);
                    // Each change is sent as room;time#, with the time in the same format as the
                    // file.
                    message.Append(pair.Key + ";" + node.InnerText + "#");
                }
                foreach (string room in delItems.Keys)
                {
                    XmlNode node = rootNode.SelectSingleNode(string.Format("Extension[@value='{0}']", room));
                    if (node != null)
                    {
                        rootNode.RemoveChild(node);
                    }
                    // Sent as remove:room# whether or not the file had an element for that room.
                    message.Append("remove:" + room + "#");
                }
                doc.Save(Path.Combine(Utilities.AppDataPath, Utilities.WakeupCallsPath));
            }
            catch (Exception ex)
            {
                Log.Error("Error when saving the wake-up calls");
                Log.Exception(ex);
            }
            finally
            {
                // ReleaseMutex only when WaitOne succeeded, because releasing an unowned mutex
                // throws; Close frees this handle in either case.
                if (locked)
                {
                    fileLockMutex.ReleaseMutex();
                }
                fileLockMutex.Close();
            }
            // Runs even when the save failed, sending whatever entries were appended before the
            // failure; with nothing changed it writes zero bytes.
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(message.ToString());
                _pipe.Write(data, 0, data.Length);
                _pipe.Flush();
            }
            catch (Exception ex)
            {
                Log.Error("The wake-up calls could not be sent to the service");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Connects to the service's pipe and reads its replies: ACK room;time# sets a call,
        /// ACK room;rem# removes it, err_wk;room# and err_wkdr;room# tell a call failed.
        /// </summary>
        private void ReadPipe()
        {
            try
            {
                // Strips the name the same way the service's listener does, so both ends use the
                // same pipe.
                string name = PipeName.Substring(PipeName.LastIndexOf('\\') + 1);
                // Connect without a timeout blocks this background thread until the service's pipe
                // exists.
                NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut);
                pipe.Connect();
                _pipe = pipe;
                byte[] buffer = new byte[4096];
                // Text after the last # is kept in rest and put in front of the next chunk. For
                // example, reads "ACK101;rem#ACK10" and "2;rem#" yield ACK101;rem and then
                // ACK102;rem. A chunk with no # gives last = -1, so the whole text waits in rest.
                string rest = string.Empty;
                int read;
                while ((read = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string text = rest + Encoding.UTF8.GetString(buffer, 0, read);
                    int last = text.LastIndexOf('#');
                    rest = text.Substring(last + 1);
                    foreach (string reply in text.Substring(0, last + 1).Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        PipeReply(reply);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when reading from the service's pipe");
                Log.Exception(ex);
            }
        }

        private void PipeReply(string reply)
        {
            Log.Info("Reply from the service:" + reply);
            // For example, "ACK101;rem" splits to ACK101 and rem, and Substring(3) gives room 101
            // to remove; "err_wk;101" takes the room from the second part. Replies without a ';'
            // are ignored.
            string[] parts = reply.Split(';');
            if (parts.Length < 2)
            {
                return;
            }
            // Locked because this runs on the pipe thread rather than the one that built the form.
            lock (WakeUpCallDict)
            {
                if (parts[0].StartsWith("ACK") && parts[1].Trim() != "rem")
                {
                    WakeUpCallDict[parts[0].Substring(3)] = DateTime.ParseExact(parts[1].Trim(), "yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo);
                }
                else if (parts[0].StartsWith("ACK"))
                {
                    WakeUpCallDict.Remove(parts[0].Substring(3));
                }
                else
                {
                    Log.Error("The wake-up call of room " + parts[1] + " failed: " + parts[0]);
                    WakeUpCallDict.Remove(parts[1]);
                }
                if (ShownRooms != null)
                {
                    // Rebuilds the list in the same view so it reflects the new calls; through
                    // ShowRooms this also clears the room selection.
                    ShowRooms(ShownRooms.DispType);
                }
            }
        }

        private void LogOut()
        {
            sessionTimeOut.Unregister();
            // Ends the forms-authentication ticket and marks the session as logged off.
            FormsAuthentication.SignOut();
            Session.IsLoggedOn = false;
        }

        /// <summary>
        /// Makes the extension's forwarding profile of that name current; without one of that
        /// name the current profile stays and an error is logged.
        /// </summary>
        public static void SetCurrProf(Extension ext, string profileName)
        {
            // Array.Find returns the first profile whose name matches exactly (case-sensitive), or
            // null.
            FwdProfile fwdProf = Array.Find(ext.FwdProfiles, p => p.Name == profileName);
            if (fwdProf != null)
            {
                ext.CurrentProfile = fwdProf;
            }
            else
            {
                Log.Error(String.Format("The profile couldn't be set because the '{0}' profile doesn't exists", profileName));
            }
        }
    }
}
