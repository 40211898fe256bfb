using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using HtmlTextWriter = System.Web.UI.HtmlTextWriter;
using System.Xml;
using Gizmox.WebGUI.Forms;
using syleZa;
using TCX.Configuration;
using telvoTia;
using telvoTia.Printing;
using Xunit;
using static Tests.WebUISetup;
using Configuration = telvoTia.Configuration;

namespace Tests
{
    /// <summary>
    /// The web UI, driven as the host example drives it: forms shown, controls
    /// found by name, clicks and typing; what comes back is read from standard output (message
    /// boxes), the controls, the phone-system stand-in's data, the XML files and the logs
    /// </summary>
    public class WebUIJobTests : IDisposable
    {
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private readonly StringWriter _out = new StringWriter();
        private readonly TextWriter _stdout = Console.Out;

        public WebUIJobTests()
        {
            WebUISetup.Init();
            ServiceSetup.ResetPhoneSystem();
            GuestIn103();
            HttpContext.Current = new HttpContext(new HttpRequest("PhoneSysMainForm.wgx", "http://localhost/PhoneSysMainForm.wgx", ""), new HttpResponse(TextWriter.Null));
            Console.SetOut(_out);
        }

        /// <summary>
        /// Room 103 checked in, in DND, clean and occupied, with a wake-up call
        /// </summary>
        private void GuestIn103()
        {
            File.WriteAllText(Harness.WakeupFile, "<WakeUpCalls><Extension value=\"103\">2030-01-02 07:30</Extension></WakeUpCalls>");
            Extension guest = Harness.Ext("103");
            guest.Properties.Add(new DNProperty { Name = "STARTTIME", Value = "2030-01-01T10:00:00" });
            guest.Properties.Add(new DNProperty { Name = "ROOMSTAT", Value = "4" });
            guest.UserStatus = UserStatusType.LoggedOn;
        }

        public void Dispose()
        {
            Console.SetOut(_stdout);
            foreach (Form form in Application.OpenForms.ToList())
            {
                form.Close();
            }
        }

        private static PhoneSysMainForm ShowMain()
        {
            PhoneSysMainForm main = new PhoneSysMainForm();
            main.Show();
            return main;
        }

        private static string[] Rows(Control root, string list = "extListView")
        {
            return Find<ListView>(root, list).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))).ToArray();
        }

        private static Control Page(PhoneSysMainForm main)
        {
            return Find<Panel>(main, "contentPanel").Controls[0];
        }

        /// <summary>
        /// The login form refuses an empty user name or password and wrong credentials, and
        /// anyone while the phone system holds none; the right ones (admin / secret in the
        /// stand-in's data) set the forms-authentication cookie and redirect
        /// </summary>
        [Theory]
        [InlineData(null, "", "x", "MessageBox (Warning) Hotel Interface: Please enter a user name.")]
        [InlineData(null, "admin", "", "MessageBox (Warning) Hotel Interface: Please enter a password.")]
        [InlineData("", "admin", "secret", "MessageBox (Warning) Login: The user name or password is incorrect.")]
        [InlineData(null, "admin", "secret", "Redirect: ")]
        [InlineData("front/desk", "front", "wrong", "MessageBox (Warning) Login: The user name or password is incorrect.")]
        [InlineData("front/desk", "other", "desk", "MessageBox (Warning) Login: The user name or password is incorrect.")]
        [InlineData("front/desk", "front", "desk", "Redirect: ")]
        public void Login(string credentials, string user, string password, string expected)
        {
            if (credentials == string.Empty)
            {
                PhoneSystem.Root.Parameters.RemoveAll(p => p.Name == "HOTELUSERNAME" || p.Name == "HOTELPASSWORD");
            }
            else if (credentials != null)
            {
                PhoneSystem.Root.GetParameterByName("HOTELUSERNAME").Value = credentials.Split('/')[0];
                PhoneSystem.Root.GetParameterByName("HOTELPASSWORD").Value = credentials.Split('/')[1];
            }
            LoginForm login = new LoginForm();
            login.Show();
            Assert.Equal(new[] { "English" }, Find<ComboBox>(login, "languageComboBox").Items.Cast<object>().Select(i => i.ToString()));
            Find<TextBox>(login, "userNameTextBox").Text = user;
            Find<TextBox>(login, "passwordTextBox").Text = password;
            Find<Button>(login, "LoginButton").PerformClick();
            Assert.Contains(expected, _out.ToString());
            Assert.Equal(expected.StartsWith("Redirect"), HttpContext.Current.Response.Cookies.AllKeys.Contains(System.Web.Security.FormsAuthentication.FormsCookieName));
        }

        /// <summary>
        /// Each navigation entry shows its page in the content panel; a page's GoHome finds
        /// the form three parents up and puts the rooms list back; selecting a room (behind the
        /// licence check, as RoomsCtrl calls it) sets the room actions
        /// </summary>
        [Fact]
        public void MainFormNavigationAndRoomActions()
        {
            PhoneSysMainForm main = ShowMain();
            string[] pages = { "allRoomsButton:RoomsCtrl", "configurationButton:Configuration", "activationButton:Activate3Cx", "adminCredentialsButton:AdminCredentials", "minibarLogButton:LogViewer" };
            foreach (string entry in pages)
            {
                Find<Button>(main, entry.Split(':')[0]).PerformClick();
                Assert.Equal(entry.Split(':')[1], Page(main).GetType().Name);
            }
            Find<Button>(main, "adminCredentialsButton").PerformClick();
            Find<Button>(Page(main), "cancelButton").PerformClick();
            Assert.IsType<RoomsCtrl>(Page(main));
            Assert.DoesNotContain("An exception occurred", _out.ToString());

            Button checkIn = Find<Button>(main, "checkInButton"), wakeup = Find<Button>(main, "wakeupButton");
            Find<ListView>(main, "extListView").SelectedIndex = 0;
            Assert.False(checkIn.Enabled, "the free version offers no room actions");
            main.ExtSelected(Harness.Ext("101"), false);
            Assert.True(checkIn.Enabled && !wakeup.Enabled);
            main.ExtSelected(Harness.Ext("103"), true);
            Assert.True(!checkIn.Enabled && wakeup.Enabled);
            Find<Button>(main, "emptyRoomsButton").PerformClick();
            Assert.False(checkIn.Enabled || wakeup.Enabled);
        }

        /// <summary>
        /// The rooms views with their columns (room, name, DND, messages, external calls,
        /// wake-up time, room status translated for the protocol); rooms of other groups left out
        /// </summary>
        [Theory]
        [InlineData("allRoomsButton", "101|||Available|0|Blocked||Not specified", "103|Anna Smith|Away|0|Available|Wednesday, January 2, 2030 7:30 AM|Clean, occupied")]
        [InlineData("emptyRoomsButton", "101|||Available|0|Blocked||Not specified", null)]
        [InlineData("occupiedRoomsButton", null, "103|Anna Smith|Away|0|Available|Wednesday, January 2, 2030 7:30 AM|Clean, occupied")]
        [InlineData("wakeUpCallsButton", null, "103|Anna Smith|Away|0|Available|Wednesday, January 2, 2030 7:30 AM|Clean, occupied")]
        public void RoomsViews(string view, string room101, string room103)
        {
            Harness.Ext("102").Groups[0].Name = "Staff";
            PhoneSysMainForm main = ShowMain();
            Find<Button>(main, view).PerformClick();
            string[] rows = Rows(main);
            Assert.Equal(new[] { room101, room103 }.Where(r => r != null).Select(r => r.Replace("|||", "| |")), rows);
        }

        /// <summary>
        /// A change the phone system reports (Updated, Inserted, Deleted) reaches the shown list;
        /// an inserted row has all the cells of a loaded one; a room of a group not shown stays out
        /// </summary>
        [Fact]
        public void PhoneSystemChangesUpdateTheList()
        {
            PhoneSysMainForm main = ShowMain();
            Extension room = Harness.Ext("101");
            room.UserStatus = UserStatusType.LoggedOn;
            room.VoiceMailBox = new VMBInformation(2, 1);
            PhoneSystem.Root.RaiseEvent("Updated", "DN", room);
            Assert.StartsWith("101||Away|2|", Rows(main)[0]);
            PhoneSystem.Root.RaiseEvent("Deleted", "DN", room);
            Assert.Equal(2, Rows(main).Length);
            PhoneSystem.Root.RaiseEvent("Inserted", "DN", room);
            Assert.Equal("101| |Away|2|Blocked||Not specified", Rows(main)[0]);
            Extension guest = Harness.Ext("103"), staff = Harness.Ext("102");
            PhoneSystem.Root.RaiseEvent("Deleted", "DN", guest);
            PhoneSystem.Root.RaiseEvent("Inserted", "DN", guest);
            Assert.Equal("103|Anna Smith|Away|0|Available|Wednesday, January 2, 2030 7:30 AM|Clean, occupied", Rows(main)[2]);
            PhoneSystem.Root.RaiseEvent("Deleted", "DN", staff);
            staff.Groups[0].Name = "Staff";
            PhoneSystem.Root.RaiseEvent("Updated", "DN", staff);
            PhoneSystem.Root.RaiseEvent("Inserted", "DN", staff);
            Assert.Equal(new[] { "101", "103" }, Rows(main).Select(r => r.Split('|')[0]));
        }

        /// <summary>
        /// Check-in offers the free rooms only, requires a first name and a valid e-mail, then
        /// sets up the extension and the list shows the room occupied
        /// </summary>
        [Fact]
        public void CheckInSetsUpTheRoom()
        {
            // The test host's configuration gets the setting the web UI's web.config has
            System.Configuration.ConfigurationManager.AppSettings.Set("AvProfile", "Available");
            PhoneSysMainForm main = ShowMain();
            main.ExtSelected(Harness.Ext("102"), false);
            Find<Button>(main, "checkInButton").PerformClick();
            CheckIn dialog = Application.OpenForms.OfType<CheckIn>().Single();
            ComboBox rooms = Find<ComboBox>(dialog, "extComboBox");
            Assert.Equal(new[] { "101", "102" }, rooms.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal("102", rooms.SelectedItem.ToString());
            Button ok = Find<Button>(dialog, "okButton");
            ok.PerformClick();
            Find<TextBox>(dialog, "fNameTextBox").Text = "John";
            Find<TextBox>(dialog, "mailTextBox").Text = "john@invalid";
            ok.PerformClick();
            Assert.Contains("(Error) Hotel Interface: Please enter the guest's first name.", _out.ToString());
            Assert.Contains("(Error) Hotel Interface: The e-mail address is not valid.", _out.ToString());
            Find<TextBox>(dialog, "lNameTextBox").Text = "Doe";
            Find<TextBox>(dialog, "mailTextBox").Text = "john@example.com";
            Find<TextBox>(dialog, "callerIdTextBox").Text = "5551234";
            Extension room = Harness.Ext("102");
            room.VoiceMailBox = new VMBInformation(3, 1);
            room.CurrentProfileName = "Away";
            ok.PerformClick();
            Assert.DoesNotContain(dialog, Application.OpenForms);
            string data = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(PhoneSystem.DataFile), "<Extension Number=\"102\"[^>]*>").Value;
            Assert.Equal("<Extension Number=\"102\" FirstName=\"John\" LastName=\"Doe\" EmailAddress=\"john@example.com\" OutboundCallerID=\"5551234\" UserStatus=\"LoggedOff\" Internal=\"false\" NoAnswerTimeout=\"20\" VMEmailOptions=\"Attachment\" VMEnabled=\"true\" CurrentProfile=\"Available\">", data);
            Assert.Equal("0/0", room.VoiceMailBox.Total + "/" + room.VoiceMailBox.New);
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-ddTHH"), room.GetPropertyByName("STARTTIME").Value);
            Find<Button>(main, "occupiedRoomsButton").PerformClick();
            Assert.Equal(new[] { "102", "103" }, Rows(main).Select(r => r.Split('|')[0]));
        }

        /// <summary>
        /// The wake-up calls dialog lists the calls of the XML; a deleted and an edited call
        /// reach the XML and, over the pipe, the service (behind its licence check), whose log
        /// shows them and whose ACK replies update the rooms list
        /// </summary>
        [Fact]
        public void WakeUpCallsReachXmlAndService()
        {
            using (Harness service = new Harness(SuppProtocols.Fidelio))
            {
                GuestIn103();
                service.WakeUpCalls["103"] = new DateTime(2030, 1, 2, 7, 30, 0);
                PhoneSysMainForm.PipeName = "\\\\.\\pipe\\" + service.PipeName;
                PhoneSysMainForm main = ShowMain();
                Harness.WaitUntil(() => Harness.Field(main, "_pipe") != null);
                main.ExtSelected(Harness.Ext("103"), true);
                Find<Button>(main, "wakeupButton").PerformClick();
                WakeupCalls dialog = Application.OpenForms.OfType<WakeupCalls>().Single();
                Assert.Equal(new[] { "103|2030-01-02 07:30" }, Rows(dialog, "wakeupCallsListView"));
                Find<Button>(dialog, "delSelItemButton").PerformClick();
                Find<Button>(dialog, "okButton").PerformClick();
                Harness.WaitUntil(() => !main.WakeUpCallDict.ContainsKey("103"));
                Assert.DoesNotContain("103", File.ReadAllText(Harness.WakeupFile));
                Assert.Equal("103|Anna Smith|Away|0|Available||Clean, occupied", Rows(main)[2]);

                File.WriteAllText(Harness.WakeupFile, "<WakeUpCalls><Extension value=\"101\">2030-01-03 06:00</Extension></WakeUpCalls>");
                main.ExtSelected(Harness.Ext("101"), true);
                Find<Button>(main, "wakeupButton").PerformClick();
                dialog = Application.OpenForms.OfType<WakeupCalls>().Single();
                // The dialog has no time picker of its own: its handler for one is called directly.
                Harness.Invoke(dialog, "setWakeUpCall_okBtnClick", new DateTime(2030, 1, 3, 6, 45, 0));
                Find<Button>(dialog, "okButton").PerformClick();
                Harness.WaitUntil(() => main.WakeUpCallDict.ContainsKey("101"));
                Assert.Contains("<Extension value=\"101\">2030-01-03 06:45</Extension>", File.ReadAllText(Harness.WakeupFile));
                Assert.Equal(new DateTime(2030, 1, 3, 6, 45, 0), service.WakeUpCalls["101"]);
                Harness.WaitUntil(() => Rows(main)[0].Contains("Thursday, January 3, 2030 6:45 AM"));
                string log = string.Concat(Directory.GetFiles(Path.Combine(ServiceSetup.DataPath, "Data/Logs")).Select(Harness.ReadShared));
                Assert.Contains("Message received from pipe:remove:103#", log);
                Assert.Contains("Reply from the service:ACK103;rem", log);
                Assert.Contains("Message received from pipe:101;2030-01-03 06:45#", log);
            }
        }

        /// <summary>
        /// In the free version every section of the configuration page is disabled
        /// </summary>
        [Fact]
        public void ConfigurationDisabledInFreeVersion()
        {
            Configuration page = new Configuration();
            page.PerformLoad();
            foreach (string name in new[] { "ipPmsTextBox", "portPmsTextBox", "wakeDrComboBox", "okButton", "applyButton", "hotelIvrComboBox", "addButton", "pbxConfigCheckBox", "minibarCheckBox" })
            {
                Assert.False(Find<Control>(page, name).Enabled, name);
            }
        }

        /// <summary>
        /// The configuration page behind the licence check: its controls filled as its load does
        /// after the check (protocols, IVRs, the settings file's values)
        /// </summary>
        private static Configuration BehindLicenceCheck(int protocol = 1)
        {
            Configuration page = new Configuration();
            page.PerformLoad();
            Type item = typeof(Configuration).Assembly.GetType("telvoTia.GenericComboItem");
            ComboBox protocols = Find<ComboBox>(page, "protocolComboBox");
            protocols.Items.Add(Activator.CreateInstance(item, "TCXPMS", SuppProtocols.TCXPMS));
            protocols.Items.Add(Activator.CreateInstance(item, "Fidelio", SuppProtocols.Fidelio));
            protocols.Tag = SuppProtocols.Fidelio;
            IVR[] ivrs = { new IVR { Number = "800", Name = "Wake-up" }, new IVR { Number = "801", Name = "Hotel" } };
            foreach (string box in new[] { "wakeDrComboBox", "hotelIvrComboBox" })
            {
                ComboBox combo = Find<ComboBox>(page, box);
                combo.Items.Add(Activator.CreateInstance(item, ivrs[0].Name, ivrs[0]));
                combo.Items.Add(Activator.CreateInstance(item, ivrs[1].Name, ivrs[1]));
                combo.SelectedIndex = box == "wakeDrComboBox" ? 0 : 1;
                combo.Tag = combo.SelectedIndex;
            }
            Find<ComboBox>(page, "readDirComboBox").Items.Add(Activator.CreateInstance(item, "n", MinibarDirection.NumofItemsToCode));
            Find<ComboBox>(page, "readDirComboBox").SelectedIndex = 0;
            Find<TextBox>(page, "ipPmsTextBox").Tag = "192.168.1.10";
            typeof(Configuration).GetField("_ipPmsFidelio", Any).SetValue(page, "192.168.1.10");
            typeof(Configuration).GetField("_ipPms3cx", Any).SetValue(page, string.Empty);
            Find<TextBox>(page, "portPmsTextBox").Text = "5010";
            Find<TextBox>(page, "portPmsTextBox").Tag = "5010";
            Find<TextBox>(page, "localPortIvrTextBox").Text = "8090";
            Find<TextBox>(page, "nameDialCodeTextBox").Text = "*55";
            protocols.SelectedIndex = protocol;
            return page;
        }

        /// <summary>
        /// The configuration page behind the licence check: the rules SaveData applies before it
        /// saves anything
        /// </summary>
        [Theory]
        [InlineData("ipPmsTextBox", "300.1.1.1", false, "The PMS IP address is not valid.")]
        [InlineData("portPmsTextBox", "70000", false, "The PMS port is not valid.")]
        [InlineData("localPortIvrTextBox", "abc", true, "The IVR port is not valid.")]
        [InlineData("nameDialCodeTextBox", "", true, "Please enter the dial code.")]
        [InlineData("successMediaTextBox", "", true, "Please choose the success media file.")]
        [InlineData("hotelIvrComboBox", "0", true, "The wake-up call IVR and the hotel IVR must be different.")]
        public void ConfigurationRules(string box, string value, bool dialCodes, string expected)
        {
            Configuration page = BehindLicenceCheck();
            Find<CheckBox>(page, "pbxConfigCheckBox").Checked = dialCodes;
            Find<TextBox>(page, "successMediaTextBox").Text = "success.wav";
            Find<TextBox>(page, "failedMediaTextBox").Text = "failed.wav";
            if (box == "hotelIvrComboBox")
            {
                Find<ComboBox>(page, box).SelectedIndex = int.Parse(value);
            }
            else
            {
                Find<TextBox>(page, box).Text = value;
            }
            Assert.False((bool)Harness.Invoke(page, "SaveData", false));
            Assert.Contains("(Error) Hotel Interface: " + expected, _out.ToString());
        }

        /// <summary>
        /// The configuration page behind the licence check: minibar codes must be numeric and not
        /// repeated
        /// </summary>
        [Theory]
        [InlineData("abc", "Please enter a product name and a numeric code.", 0)]
        [InlineData("5", "This minibar code is already in the list.", 0)]
        [InlineData("7", null, 1)]
        public void MinibarCodes(string code, string expected, int added)
        {
            Configuration page = BehindLicenceCheck();
            ListBox items = Find<ListBox>(page, "minibarListBox");
            items.Items.Add(Activator.CreateInstance(typeof(Configuration).Assembly.GetType("telvoTia.MinibarItem"), "Water", "5"));
            Find<TextBox>(page, "prodNameTextBox").Text = "Juice";
            Find<TextBox>(page, "prodCodeTextBox").Text = code;
            Harness.Invoke(page, "addButton_Click", null, EventArgs.Empty);
            Assert.Equal(1 + added, items.Items.Count);
            Assert.Equal(expected != null, _out.ToString().Contains("(Error) Hotel Interface: " + expected));
        }

        /// <summary>
        /// The configuration page and its groups dialog behind the licence check: switching
        /// protocols keeps both IPs, also when the page loads with TCXPMS; the groups dialog lists
        /// the phone system's groups, selects all and returns the checked names, and checks only
        /// the names chosen before when opened again; saving writes the port and groups to the
        /// settings file and the parameters to the phone system, then tries the service restart,
        /// which has no service manager under Mono; a save that fails (no wakeup_DR in the file)
        /// reports no success
        /// </summary>
        [Fact]
        public void ProtocolSwitchGroupsAndSave()
        {
            Configuration page = BehindLicenceCheck();
            TextBox ip = Find<TextBox>(page, "ipPmsTextBox");
            ComboBox protocols = Find<ComboBox>(page, "protocolComboBox");
            Assert.Equal("192.168.1.10", ip.Text);
            protocols.SelectedIndex = 0;
            Assert.Equal("127.0.0.1", ip.Text);
            ip.Text = "10.0.0.5";
            protocols.SelectedIndex = 1;
            Assert.Equal("192.168.1.10", ip.Text);
            protocols.SelectedIndex = 0;
            Assert.Equal("10.0.0.5", ip.Text);
            protocols.SelectedIndex = 1;
            Configuration loadedWithTcx = BehindLicenceCheck(0);
            Find<ComboBox>(loadedWithTcx, "protocolComboBox").SelectedIndex = 1;
            Assert.Equal("192.168.1.10", Find<TextBox>(loadedWithTcx, "ipPmsTextBox").Text);

            Find<Control>(page, "selectGrpButton").Enabled = true;
            Harness.Invoke(page, "selectGrpButton_Click", null, EventArgs.Empty);
            SelectGroups groups = Application.OpenForms.OfType<SelectGroups>().Single();
            CheckedListBox list = Find<CheckedListBox>(groups, "chkGrpListBox");
            Assert.Equal(new[] { "Rooms", "MANAGEMENT" }, list.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal(new object[] { "Rooms" }, list.CheckedItems);
            Find<CheckBox>(groups, "selAllCheckBox").PerformClick();
            Find<Button>(groups, "okButton").PerformClick();
            Assert.Equal("Rooms,MANAGEMENT", Find<Label>(page, "selectedGrpsLabel").Text);
            PhoneSystem.Root.Groups.Add(new Group { Name = "Rooms 2" });
            SelectGroups again = new SelectGroups(page, "Rooms 2");
            again.ShowDialog();
            Assert.Equal(new object[] { "Rooms 2" }, Find<CheckedListBox>(again, "chkGrpListBox").CheckedItems);
            again.Close();

            Find<TextBox>(page, "portPmsTextBox").Text = "5020";
            Assert.True((bool)Harness.Invoke(page, "SaveData", false));
            string conf = File.ReadAllText(Path.Combine(ServiceSetup.DataPath, "Bin/3CXHotelConfFile.xml"));
            Assert.Contains("<port_pms>5020</port_pms>", conf);
            Assert.Contains("<GROUPS>Rooms,__MANAGEMENT__</GROUPS>", conf);
            Assert.Equal("1", PhoneSystem.Root.GetParameterByName("GROUPCHANGED").Value);
            Assert.Equal("0", PhoneSystem.Root.GetParameterByName("HOTELDIALCODEEN").Value);
            Assert.Contains("(Error) Hotel Interface: The service 3CXHotelModuleService could not be started.", _out.ToString());
            File.WriteAllText(Path.Combine(ServiceSetup.DataPath, "Bin/3CXHotelConfFile.xml"), conf.Replace("<wakeup_DR>800</wakeup_DR>", ""));
            Find<ComboBox>(page, "wakeDrComboBox").SelectedIndex = 1;
            Assert.False((bool)Harness.Invoke(page, "SaveData", false));
            telvoTia.Utilities.ExistGroups = new List<string> { "Rooms" };
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ServiceSetup).Assembly.Location), "3CXHotelConfFile.xml"), Path.Combine(ServiceSetup.DataPath, "Bin/3CXHotelConfFile.xml"), true);
        }

        /// <summary>
        /// The configuration page behind the licence check: prompts uploaded under the names of
        /// those in the media folder replace them
        /// </summary>
        [Fact]
        public void UploadedPromptsReplaceTheirNamesakes()
        {
            Configuration page = BehindLicenceCheck();
            Find<CheckBox>(page, "pbxConfigCheckBox").Checked = true;
            Find<ComboBox>(page, "hotelIvrComboBox").SelectedIndex = -1;
            string media = Path.Combine(telvoTia.Utilities.AppDataPath, telvoTia.Utilities.MediaFiles);
            Directory.CreateDirectory(Path.Combine(ServiceSetup.DataPath, "Data/MediaFiles"));
            foreach (string prompt in new[] { "success", "failed" })
            {
                File.WriteAllText(Path.Combine(media, prompt + ".wav"), "old");
                PhoneSystem.Root.GetParameterByName(prompt == "success" ? "HOTELSUCCMEDIAFILE" : "HOTELFAILEDMEDIAFILE").Value = Path.Combine(media, prompt + ".wav");
                // As an upload leaves it: the file in the temp folder, its name in the box
                TextBox box = Find<TextBox>(page, prompt + "MediaTextBox");
                box.Text = prompt + ".wav";
                box.Tag = Path.Combine(ServiceSetup.Root, box.Text);
                File.WriteAllText(box.Tag.ToString(), "new");
            }
            Harness.Invoke(page, "SaveData", false);
            Assert.Equal(new[] { "new", "new" }, new[] { "success", "failed" }.Select(p => File.ReadAllText(Path.Combine(media, p + ".wav"))));
        }

        /// <summary>
        /// The activation page lists the countries, refuses each empty or bad field with its
        /// message, sends a valid form to the licence stand-in, which refuses, and shows why
        /// </summary>
        [Theory]
        [InlineData("", "Please enter the licence key.")]
        [InlineData("companyTextBox=", "Please enter the company name.")]
        [InlineData("contactTextBox=", "Please enter the contact name.")]
        [InlineData("emailTextBox=bad", "The e-mail address is not valid.")]
        [InlineData("phoneTextBox=abc", "The phone number is not valid.")]
        [InlineData("country=0", "Please select a country.")]
        [InlineData("ressellerTextBox=", "Please enter the reseller.")]
        [InlineData("ressellerTextBox=0123456789012345678901234567890123456789012345", "The reseller may have at most 45 characters.")]
        [InlineData("valid", "The activation failed: The activation was refused: no licence is granted here")]
        public void Activation(string change, string expected)
        {
            Activate3Cx page = new Activate3Cx();
            page.PerformLoad();
            ComboBox countries = Find<ComboBox>(page, "countryComboBox");
            Assert.True(countries.Items.Count > 100);
            if (change != string.Empty)
            {
                foreach (string field in new[] { "licKeyTextBox=ABCD-1234", "companyTextBox=Hotel", "contactTextBox=Ann", "emailTextBox=ann@example.com", "phoneTextBox=+44 20", "ressellerTextBox=Shop" })
                {
                    Find<TextBox>(page, field.Split('=')[0]).Text = field.Split('=')[1];
                }
                countries.SelectedIndex = 5;
                if (change.StartsWith("country"))
                {
                    countries.SelectedIndex = 0;
                }
                else if (change != "valid")
                {
                    Find<TextBox>(page, change.Split('=')[0]).Text = change.Split('=')[1];
                }
            }
            Harness.Invoke(page, "activateButton_Click", null, EventArgs.Empty);
            Assert.EndsWith("Hotel Interface: " + expected, _out.ToString().Trim());
        }

        /// <summary>
        /// Admin credentials, none set yet, refuse empty fields and an unconfirmed password; a
        /// valid change is stored in the phone system and the next login uses it
        /// </summary>
        [Fact]
        public void AdminCredentialsChangeTheLogin()
        {
            PhoneSystem.Root.Parameters.RemoveAll(p => p.Name == "HOTELUSERNAME" || p.Name == "HOTELPASSWORD");
            PhoneSysMainForm main = ShowMain();
            Find<Button>(main, "adminCredentialsButton").PerformClick();
            Control page = Page(main);
            Button ok = Find<Button>(page, "okButton");
            ok.PerformClick();
            Find<TextBox>(page, "adminIDTextBox").Text = "front";
            ok.PerformClick();
            Find<TextBox>(page, "adminPassTextBox").Text = "desk";
            Find<TextBox>(page, "confPassTextBox").Text = "dsek";
            ok.PerformClick();
            Assert.Contains("Please enter a user name.\nMessageBox (Error) Hotel Interface: Please enter a password.\nMessageBox (Error) Hotel Interface: The password and its confirmation do not match.", _out.ToString().Replace("\r", ""));
            Find<TextBox>(page, "confPassTextBox").Text = "desk";
            ok.PerformClick();
            Assert.IsType<RoomsCtrl>(Page(main));
            Assert.Contains("<Parameter Name=\"HOTELPASSWORD\" Value=\"desk\"", File.ReadAllText(PhoneSystem.DataFile));
            LoginForm login = new LoginForm();
            login.Show();
            Find<TextBox>(login, "userNameTextBox").Text = "front";
            Find<TextBox>(login, "passwordTextBox").Text = "none";
            Find<Button>(login, "LoginButton").PerformClick();
            Assert.Contains("The user name or password is incorrect.", _out.ToString());
        }

        /// <summary>
        /// The log viewer shows the log's lines newest first; a refresh adds only new lines,
        /// also while the logger holds the log open, sharing it for reading only
        /// </summary>
        [Fact]
        public void LogViewerShowsTheLogNewestFirst()
        {
            string log = Path.Combine(ServiceSetup.DataPath, "Data/Logs/CallCharge.log");
            File.WriteAllText(log, "10:00|Room 101 0.20\n10:05|Room 102 1.10\n");
            PhoneSysMainForm main = ShowMain();
            Find<Button>(main, "callChargeLogButton").PerformClick();
            Assert.Equal(new[] { "10:05|Room 102 1.10", "10:00|Room 101 0.20" }, Rows(main, "mbLogsListView"));
            File.AppendAllText(log, "10:09|Room 103 0.50\n");
            Find<ToolBar>(main, "refreshBtnToolBar").Buttons[0].PerformClick();
            Assert.Equal(new[] { "10:09|Room 103 0.50", "10:05|Room 102 1.10", "10:00|Room 101 0.20" }, Rows(main, "mbLogsListView"));
            using (StreamWriter logger = new StreamWriter(Path.Combine(ServiceSetup.DataPath, "Data/Logs/Held.log")))
            {
                logger.WriteLine("10:12|Room 101 0.30");
                logger.Flush();
                LogViewer viewer = new LogViewer("Data/Logs/Held.log");
                viewer.PerformLoad();
                Assert.Equal(new[] { "10:12|Room 101 0.30" }, Rows(viewer, "mbLogsListView"));
            }
        }

        /// <summary>
        /// Two sessions' queries at the same time both run on the web UI's one database connection
        /// </summary>
        [Fact]
        public void ConcurrentQueriesShareTheConnection()
        {
            System.Threading.Tasks.Task<System.Data.DataSet>[] queries = Enumerable.Range(0, 2).Select(i => System.Threading.Tasks.Task.Run(() => telvoTia.Utilities.ExecQuery("SELECT 1 FROM pg_sleep(0.2)"))).ToArray();
            Assert.All(queries, query => Assert.Equal(1, query.Result.Tables[0].Rows.Count));
        }

        /// <summary>
        /// A printable list writes its columns and rows (not the hidden first one) as an HTML
        /// table, with the footer row of a label in its Tag
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData("Total:5", "<TR><TD align=\"center\" colspan=\"3\">Total</TD><TD align=\"right\" colspan=\"2\">5</TD></TR>")]
        public void PrintableListViewWritesAnHtmlTable(string footer, string footerHtml)
        {
            PrintableListView list = new PrintableListView();
            list.Columns.AddRange(new[] { new ColumnHeader(), new ColumnHeader { Text = "Room" }, new ColumnHeader { Text = "Time" } });
            ListViewItem row = list.Items.Add("");
            row.SubItems.Add("101");
            row.SubItems.Add("07:30");
            list.Tag = footer == null ? null : new Label { Text = footer };
            StringWriter html = new StringWriter();
            ((IPrintableControl)list).Print(new HtmlTextWriter(html));
            Assert.Equal("<TABLE border=\"1\"><TR><TD>Room</TD><TD>Time</TD></TR><TR><TD>101</TD><TD>07:30</TD></TR>" + footerHtml + "</TABLE>", html.ToString());
        }

        /// <summary>
        /// The session time-out component is registered when the main form loads; the
        /// client's LogSesOut logs the user out
        /// </summary>
        [Fact]
        public void SessionTimeOutLogsOut()
        {
            VWGContext.Current.Session.IsLoggedOn = true;
            PhoneSysMainForm main = ShowMain();
            ((SessionTimeOut)Harness.Field(main, "sessionTimeOut")).PerformEvent("LogSesOut");
            Assert.False(VWGContext.Current.Session.IsLoggedOn);
        }

        /// <summary>
        /// With the request's session state, the security module sets the session's logged-on
        /// state to the request's authentication and keeps the browser type on log-on
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SecurityModuleFollowsTheAuthentication(bool authenticated)
        {
            HttpContext context = HttpContext.Current;
            context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(authenticated ? "front" : ""), null);
            HttpApplication application = new HttpApplication();
            typeof(HttpApplication).GetField("context", Any).SetValue(application, context);
            WebGUISecurityModule module = new WebGUISecurityModule();
            Harness.Invoke(module, "httpApplication_PostAcquireRequestState", application, EventArgs.Empty);
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(context, new System.Web.SessionState.HttpSessionStateContainer("s1",
                new System.Web.SessionState.SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false));
            VWGSession session = new VWGSession { IsLoggedOn = !authenticated };
            context.Session["WebGUI.Session"] = session;
            Harness.Invoke(module, "httpApplication_PostAcquireRequestState", application, EventArgs.Empty);
            Assert.Equal(authenticated, session.IsLoggedOn);
            Assert.Equal(authenticated, session["browser"] != null);
        }
    }
}
