/*
 * A settings page reads the module's XML settings file and the PhoneSystem parameters into its
 * controls, then writes back only what the user changed. OnLoad fills the controls and records
 * each loaded value in the control's Tag. SaveData compares the current values against those Tags
 * to decide what to write. SaveData and SaveMiniBarCodes share one open file stream, so the
 * document is written at most twice and the stream is closed once at the end. The IP box is shared
 * by several protocols: the protocol handler swaps its text with the _ipPms3cx and _ipPmsFidelio
 * fields. The page can also stream the raw settings file to the browser through its gateway
 * action.
 */
using System;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using TCX.Configuration;
using System.Xml;
using System.ComponentModel;
using System.IO;
using Gizmox.WebGUI.Common.Gateways;
using Gizmox.WebGUI.Common.Interfaces;
using System.Drawing;
using telvoTia.Base_Controls;
using Gizmox.WebGUI.Common.Resources;
using Gizmox.WebGUI.Forms.Layout;
using syleZa;

namespace telvoTia
{
	/// <summary>
	/// Summary description for Configuration.
	/// </summary>
	public class Configuration : BaseControl, IGatewayComponent
	{
		/// <summary>
		/// Stays null until the SelectGroups dialog calls GroupsSelected. SaveData rewrites the
		/// groups in the file only when this is non-null, so opening and saving the page never
		/// touches them otherwise.
		/// </summary>
		private string _groupsStr;
		/// <summary>
		/// This is the IP for the TCXPMS protocol. It is read from the tCXPMSIP phone-system
		/// parameter at load and saved back to that parameter, never to the XML file.
		/// </summary>
		private string _ipPms3cx;
		/// <summary>
		/// This is the IP shown for the Fidelio and LodgicLink selections. It is loaded from the
		/// ip_pms element of the settings file and written back there by SaveData.
		/// </summary>
		private string _ipPmsFidelio;
		/// <summary>
		/// This is the protocol that was selected before the current change.
		/// protocolComboBox_SelectedIndexChanged reads it to know which of the two IP fields the
		/// text box was showing.
		/// </summary>
		private SuppProtocols _prevProtocol;
		/// <summary>
		/// This holds the dialog opened by the success-prompt browse button. browseDlg_FileOk
		/// compares its sender with this to route the upload, and any other dialog fills the
		/// failed-prompt box.
		/// </summary>
		OpenFileDialog _successPromptDlg;

		/// <summary>
		/// This container owns toolTip1 and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		private Label ipPmsLabel;
		private Label portPmsLabel;
		private GroupBox configGroupBox;
		private TextBox portPmsTextBox;
		private TextBox ipPmsTextBox;
		private Label wakeDrLabel;
		private ComboBox wakeDrComboBox;
		private Button okButton;
		private Panel buttonsPanel;
		private Button applyButton;
		private Button cancelButton;
		private ComboBox protocolComboBox;
		private Label protocolLabel;
		private Button selectGrpButton;
		private Label displayLGrpLabel;
		private Label selectedGrpsLabel;
		private GroupBox pbxConfigGroupBox;
		private TextBox nameDialCodeTextBox;
		private TextBox localPortIvrTextBox;
		private Label failedMediaLabel;
		private Label succeessMediaLabel;
		private Label nameMediaCodeLabel;
		private Label localPortIvrLabel;
		private Button failedMediaButton;
		private Button successMediaButton;
		/// <summary>
		/// Like successMediaTextBox, its Text shows only the file name, while its Tag holds the
		/// full path. That path is either the stored media path or a temp-folder upload.
		/// </summary>
		private TextBox failedMediaTextBox;
		private TextBox successMediaTextBox;
		private ComboBox hotelIvrComboBox;
		private Label label2;
		/// <summary>
		/// This checkbox gates the PBX section. When it is unchecked, SaveData skips all PBX
		/// validation and parameter writes, except EnDialCode, which it sets to "0".
		/// </summary>
		private CheckBox pbxConfigCheckBox;
		/// <summary>
		/// This checkbox is enabled only while pbxConfigCheckBox is checked;
		/// pbxConfigCheckBox_CheckedChanged sets it.
		/// </summary>
		private CheckBox minibarCheckBox;
		private GroupBox mbConfigGroupBox;
		/// <summary>
		/// Holds MinibarItem entries built at load from the minibarItems element and by
		/// addButton_Click. SaveMiniBarCodes compares them against the file. Its selection mode
		/// allows several entries to be selected for removal.
		/// </summary>
		private ListBox minibarListBox;
		private Button remButton;
		private Button addButton;
		private TextBox prodCodeTextBox;
		private TextBox prodNameTextBox;
		private Label prodCodeLabel;
		private Label prodNameLabel;
		private Label readDirectionLabel;
		private ComboBox readDirComboBox;
		private Button saveConfigButton;
		/// <summary>
		/// This hidden label is passed to Utilities.SetError and ClearError when the two IVR combo
		/// boxes are flagged.
		/// </summary>
		private Label dummyLabel;
		private GroupBox wakeUpDrgroupBox;
		private Label wakeUpDrHelpLabel;
		private Label confHelpLabel;
		private Label pbxConfigHlpLabel;
		private Label mbConfigHlpLabel;
		private PictureBox pictureBox8;
		private PictureBox pictureBox7;
		private PictureBox pictureBox6;
		private PictureBox pictureBox5;
		private PictureBox pictureBox4;
		private PictureBox pictureBox11;
		private PictureBox pictureBox10;
		private PictureBox pictureBox9;
		private PictureBox pictureBox12;
		private PictureBox pictureBox1;
		private PictureBox pictureBox2;
		private PictureBox pictureBox3;
		/// <summary>
		/// The twelve help picture boxes get their tips through this tool tip, which is published
		/// through Tag in the constructor.
		/// </summary>
		private ToolTip toolTip1;
        
		/// <summary>
		/// Tag must be set here, before OnLoad runs, because the base OnLoad looks for a ToolTip in
		/// Tag to attach the help texts.
		/// </summary>
		public Configuration()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Initialize the Fidelio PMS IP
            _ipPmsFidelio = string.Empty;

            // None marks that no protocol has been shown yet, so the first selection change does
            // not treat the box as holding the 3CX IP.
            _prevProtocol = SuppProtocols.None;

            // The tooltip is exposed through Tag, so the host can reach it.
            Tag = toolTip1;
		}

        #region Control events

        protected override void OnLoad(EventArgs e)
        {
            // The base call runs before any data is loaded, so the translation and tool-tip pass
            // sees only designer texts. The values filled in below are translated, where needed,
            // with GetTranslation.
            base.OnLoad(e);

            // One try covers the whole load. An exception shows a single message and leaves the
            // remaining controls as far as they were filled.
            try
            {
                // The free version disables every section and returns before anything is loaded.
                // The combo boxes stay empty, and the file and the phone system are not read.
                if (Utilities.IsFreeVersion)
                {
                    DisableControls(wakeUpDrgroupBox.Controls, true);
                    DisableControls(configGroupBox.Controls, true);
                    DisableControls(buttonsPanel.Controls, true);
                    DisableControls(pbxConfigGroupBox.Controls, true);
                    DisableControls(mbConfigGroupBox.Controls, true);
                    DisableControl(pbxConfigCheckBox, true);
                    DisableControl(minibarCheckBox, true);
                    return;
                }
                else if (!Utilities.IsPMSLicense)
                {
                    DisableControl(this.ipPmsLabel, true);
                    DisableControl(this.ipPmsTextBox, true);
                    DisableControl(this.portPmsLabel, true);
                    DisableControl(this.portPmsTextBox, true);
                    DisableControl(this.protocolComboBox, true);
                    DisableControl(this.protocolLabel, true);
                    DisableControls(pbxConfigGroupBox.Controls, true);
                    DisableControls(mbConfigGroupBox.Controls, true);
                    DisableControl(pbxConfigCheckBox, true);
                    DisableControl(minibarCheckBox, true);
                }

                // Index 0 is TCXPMS and index 1 is Fidelio. The fallback further down that selects
                // index 0 therefore picks TCXPMS.
                protocolComboBox.Items.Add(new GenericComboItem(Language.GetTranslation("config.3cxprotocol"),SuppProtocols.TCXPMS));
                protocolComboBox.Items.Add(new GenericComboItem(Language.GetTranslation("config.fidelioprotocol"), SuppProtocols.Fidelio));

                // Open the file without locking other processes
                XmlDocument confDoc = new XmlDocument();
                // FileShare.ReadWrite lets the service keep the file open while the page reads it.
                Stream confStream = System.IO.File.Open(Path.Combine(Utilities.AppDataPath, Utilities.ConfFile), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    // The document is only read here, so the stream is closed right after loading,
                    // in finally, even if the XML is malformed.
                    confDoc.Load(confStream);
                }
                finally
                {
                    confStream.Close();
                }
                
                // Get PMS data
                XmlNode hotelModuleNode = confDoc.SelectSingleNode("appSettings/Hotel_Service_Module");
                // This assumes Hotel_Service_Module exists. If it does not, the lookup throws and
                // the catch block reports the error.
                XmlNode ipNode = hotelModuleNode.SelectSingleNode("ip_pms");
                // ipPmsTextBox.Text is not set here. It is filled when the protocol is selected
                // below, through protocolComboBox_SelectedIndexChanged, which reads _ipPmsFidelio
                // and _ipPms3cx. Both fields must therefore be loaded before that selection. The
                // Tag is set only when ip_pms exists.
                if (ipNode != null)
                {
                    _ipPmsFidelio = ipNode.InnerText;
                    ipPmsTextBox.Tag = ipNode.InnerText;
                }
                // If the parameter is missing, GetParameterValue returns an empty string. The
                // protocol handler then shows the loopback fallback for TCXPMS.
                _ipPms3cx = GetParameterValue(ParameterDefinitions.tCXPMSIP.Name, PhoneSystem.Root);

                XmlNode portPmsNode = hotelModuleNode.SelectSingleNode("port_pms");
                // The port has one value for every protocol, so it is not swapped when the
                // protocol changes. Its Tag stays null when port_pms is absent, and SaveData then
                // never writes the port.
                if (portPmsNode != null)
                {
                    portPmsTextBox.Text = portPmsNode.InnerText;
                    portPmsTextBox.Tag = portPmsNode.InnerText;
                }

                // Get wakeup DR
                string wakeUpDr = string.Empty;
                XmlNode wakeNode = hotelModuleNode.SelectSingleNode("wakeup_DR");
                // The trimmed number is compared against each IVR's Number below. When wakeup_DR
                // is missing, wakeUpDr stays empty and matches only an IVR whose Number is empty.
                if (wakeNode != null)
                {
                    wakeUpDr = wakeNode.InnerText.Trim();
                }

                // Get selected protocol
                foreach (object itm in protocolComboBox.Items)
                {
                    // The cast holds because the only items in this box are the two
                    // GenericComboItems with SuppProtocols values added above.
                    SuppProtocols cmbProtocol = (SuppProtocols)((itm as GenericComboItem).value);
                    if (cmbProtocol == Utilities.CurrentProtocol)
                    {
                        protocolComboBox.SelectedItem = itm;
                        break;
                    }
                }
                // If the current protocol is not in the list, the first item is chosen so that
                // SelectedItem is never null below.
                if (protocolComboBox.SelectedItem == null)
                    protocolComboBox.SelectedIndex = 0;
                // The Tag keeps the protocol as it was at load. SaveData compares the current
                // selection against it.
                protocolComboBox.Tag = ((SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value));

                PhoneSystem ps = PhoneSystem.Root;
                // The tenant is taken by index from the GetTenants array, using
                // Utilities.CurrentTenant.
                Tenant ct = ps.GetTenants()[Utilities.CurrentTenant];

                // One IVR array feeds both the wake-up list and the hotel IVR list, so the same
                // IVR object can appear in both boxes.
                IVR[] routeIVRs = ct.GetIVRs();
                foreach (IVR rIVR in routeIVRs)
                {
                    // IVRs that already carry EXTERNALLINK are left out, so an IVR linked as the
                    // hotel IVR is not offered as a wake-up route.
                    if (rIVR.GetPropertyByName("EXTERNALLINK") == null)
                    {
                        wakeDrComboBox.Items.Add(new GenericComboItem(rIVR.Name, rIVR));
                        // The item just added has index Count - 1; for example, the third IVR
                        // added gets index 2. If several IVRs share the stored number, the last
                        // one wins.
                        if (rIVR.Number.Equals(wakeUpDr))
                        {
                            wakeDrComboBox.SelectedIndex = wakeDrComboBox.Items.Count - 1;
                        }
                    }
                }

                // This records the loaded selection, or -1 when nothing matched, so that SaveData
                // can detect a change.
                wakeDrComboBox.Tag = wakeDrComboBox.SelectedIndex;

                // The GROUPS element sits directly under appSettings, not under
                // Hotel_Service_Module.
                XmlNode groupsNode = confDoc.SelectSingleNode("appSettings/GROUPS");
                if (groupsNode != null)
                {
                    // The stored group list shows __MANAGEMENT__ as plain MANAGEMENT.
                    selectedGrpsLabel.Text = (groupsNode.InnerText.Replace("__MANAGEMENT__", "MANAGEMENT"));
                }

                // Guest PBX IVR
                string hotelDN = GetParameterValue(ParameterDefinitions.HotelIvr.Name, ps);

                foreach (IVR rIVR in routeIVRs)
                {
                    // The hotel IVR list skips IVRs whose prompt is the VAD call flow, and it
                    // includes IVRs with or without EXTERNALLINK.
                    if (!rIVR.PromptFilename.Equals("3CX VAD Callflow"))
                    {
                        hotelIvrComboBox.Items.Add(new GenericComboItem(rIVR.Name, rIVR));
                        // The same matching as the wake-up list applies here, against the HotelIvr
                        // parameter. If several IVRs match, the last one is selected.
                        if (rIVR.Number.Equals(hotelDN))
                        {
                            hotelIvrComboBox.SelectedIndex = hotelIvrComboBox.Items.Count - 1;
                        }
                    }
                }

                // This records the loaded hotel IVR index for the same change detection.
                hotelIvrComboBox.Tag = hotelIvrComboBox.SelectedIndex;

                // A disabled checkbox keeps its designer value, unchecked. Calling the handler
                // directly applies the enable state, because setting Checked may not raise the
                // event when the value is unchanged.
                if (pbxConfigCheckBox.Enabled)
                {
                    // Only the exact value "1", after trimming, checks the box. An empty or
                    // missing parameter leaves it unchecked.
                    pbxConfigCheckBox.Checked = GetParameterValue(ParameterDefinitions.EnDialCode.Name, ps).Trim().Equals("1");
                    pbxConfigCheckBox_CheckedChanged(pbxConfigCheckBox, EventArgs.Empty);
                }

                // These two texts come straight from the parameters and are empty if a parameter
                // is missing.
                localPortIvrTextBox.Text = GetParameterValue(ParameterDefinitions.HotelWebSrvPort.Name, ps);

                nameDialCodeTextBox.Text = GetParameterValue(ParameterDefinitions.HotelAccessCode.Name, ps);

                // GetParameterValue never returns null, so the Tag is always a string here. An
                // empty stored path fails File.Exists and counts as missing.
                successMediaTextBox.Tag = GetParameterValue(ParameterDefinitions.HotelSuccFile.Name, ps);
                string successFileErr = string.Empty;
                // The Tag keeps the full stored path, and the text shows only the file name. A
                // stored file that is missing leaves the text empty, and it is flagged only when
                // the PBX section is active.
                if (File.Exists(successMediaTextBox.Tag.ToString()))
                {
                    successMediaTextBox.Text = Path.GetFileName(successMediaTextBox.Tag.ToString());
                }
                else
                {
                    successMediaTextBox.Text = string.Empty;
                    if (pbxConfigCheckBox.Enabled && pbxConfigCheckBox.Checked)
                    {
                        successFileErr += Path.GetFileName(successMediaTextBox.Tag.ToString());
                        Utilities.SetError(successMediaTextBox, succeessMediaLabel);
                    }
                }
                

                failedMediaTextBox.Tag = GetParameterValue(ParameterDefinitions.HotelFailFile.Name,ps);
                if (File.Exists(failedMediaTextBox.Tag.ToString()))
                {
                    failedMediaTextBox.Text = Path.GetFileName(failedMediaTextBox.Tag.ToString());
                }
                else
                {
                    failedMediaTextBox.Text = string.Empty;
                    if (pbxConfigCheckBox.Enabled && pbxConfigCheckBox.Checked)
                    {
                        // Missing file names are gathered into one comma-separated list for a
                        // single message, for example "ok.wav, fail.wav".
                        successFileErr += (successFileErr != string.Empty ? ", " : "") + Path.GetFileName(failedMediaTextBox.Tag.ToString());
                        Utilities.SetError(failedMediaTextBox, failedMediaLabel);
                    }
                }

                // %%file%% in the translated text is replaced by the gathered names. If both
                // stored paths are empty, both boxes are flagged but the name list stays empty, so
                // no message appears.
                if (pbxConfigCheckBox.Enabled && pbxConfigCheckBox.Checked && successFileErr != string.Empty)
                {
                    MessageBox.Show(Language.GetTranslation("config.errfilemiss").Replace("%%file%%",successFileErr), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Minibar codes
                if (pbxConfigCheckBox.Enabled)
                {
                    // The checked state is computed from the parameter and then applied to the
                    // group box by calling the handler directly, for the same reason as with
                    // pbxConfigCheckBox above.
                    string miniBarOn = GetParameterValue(ParameterDefinitions.UseMinibar.Name, ps).Trim();
                    // The minibar is on only when the PBX section is on. Both "1" and "2" mean
                    // enabled, because SaveMiniBarCodes toggles between them.
                    minibarCheckBox.Checked = pbxConfigCheckBox.Checked && (miniBarOn.Equals("1") || miniBarOn.Equals("2"));
                    minibarCheckBox_CheckedChanged(minibarCheckBox, EventArgs.Empty);
                }

                // Index 0 is NumofItemsToCode and index 1 is CodeToNumofItems. The selection just
                // below relies on this order.
                readDirComboBox.Items.Add(new GenericComboItem(Language.GetTranslation("config.mbconfig.rightleftcombo"), MinibarDirection.NumofItemsToCode));
                readDirComboBox.Items.Add(new GenericComboItem(Language.GetTranslation("config.mbconfig.leftrightcombo"), MinibarDirection.CodeToNumofItems));


                // Any stored value other than CodeToNumofItems, including an empty one, selects
                // NumofItemsToCode. Index 1 relies on the order in which the items were added
                // above.
                if (GetParameterValue(ParameterDefinitions.MinibarDirect.Name, ps) == MinibarDirection.CodeToNumofItems.ToString())
                {
                    readDirComboBox.SelectedIndex = 1;
                }
                else
                {
                    readDirComboBox.SelectedIndex = 0;
                }

                // This element is also read from the top level of appSettings. A missing element
                // leaves the list empty.
                XmlNode miniBarItemsNode = confDoc.SelectSingleNode("appSettings/minibarItems");
                if (miniBarItemsNode != null)
                {
                    foreach (XmlNode itm in miniBarItemsNode.ChildNodes)
                    {
                        // Only item nodes with both a name and an id attribute are listed. Others
                        // are skipped and are dropped on the next minibar rewrite.
                        if (itm.Attributes.Count > 1 && itm.Attributes["name"] != null && itm.Attributes["id"] != null)
                        {
                            // The item is built as name first, then code, from the name and id
                            // attributes.
                            minibarListBox.Items.Add(new MinibarItem(itm.Attributes["name"].Value, itm.Attributes["id"].Value));
                        }
                    }
                }
	        }
            catch (Exception ex)
            {
                // The page class name is added to the message, so the user can see where the error
                // came from.
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // The page is left only when the save succeeded. A validation error or exception keeps
            // the user on the page with the fields flagged.
            if (SaveData(false))
            {
                GoHome();
            }
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Nothing is written. Any unsaved edits, pending uploads in the temp folder and picked
            // groups are simply dropped with the page.
            GoHome();
        }

        private void applyButton_Click(object sender, System.EventArgs e)
        {
            // The result is ignored and the page stays open. Because SaveData refreshes the Tags
            // it compares against, a second Apply writes only what changed since the first.
            SaveData(true);
        }

        // Used to initially save the parameters
        private bool SaveData(bool applyBtn)
        {
            XmlDocument confDoc;
            // The stream starts as null so that finally closes it only if File.Open was reached.
            Stream confStream = null;
            XmlNode cfgProt;

            try
            {
                // Old error marks are cleared before checking, so a field that was corrected loses
                // its mark.
                Utilities.ClearError(ipPmsTextBox, ipPmsLabel);
                Utilities.ClearError(portPmsTextBox, portPmsLabel);

                // The empty test uses the raw text, while the regex is applied to the trimmed
                // text.
                if ((ipPmsTextBox.Text == string.Empty) || !Utilities.IPValidatorRegex.IsMatch(ipPmsTextBox.Text.Trim()))
                {
                    Utilities.SetError(ipPmsTextBox, ipPmsLabel);
                    MessageBox.Show(Language.GetTranslation("config.invalidpmsip"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Unlike the IP, the port text is passed to IsValidPort without trimming.
                if ((portPmsTextBox.Text == string.Empty) || !Utilities.IsValidPort(portPmsTextBox.Text))
                {
                    Utilities.SetError(portPmsTextBox, portPmsLabel);
                    MessageBox.Show(Language.GetTranslation("config.invalidportpms"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The PBX checks run only when its section is on. They run in screen order, and
                // the first failure returns false with that field flagged.
                if (pbxConfigCheckBox.Checked)
                {
                    Utilities.ClearError(localPortIvrTextBox, localPortIvrLabel);
                    if (localPortIvrTextBox.Text == string.Empty || !Utilities.IsValidPort(localPortIvrTextBox.Text))
                    {
                        MessageBox.Show(Language.GetTranslation("config.errorport"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Utilities.SetError(localPortIvrTextBox, localPortIvrLabel);
                        return false;
                    }

                    Utilities.ClearError(nameDialCodeTextBox, nameMediaCodeLabel);
                    if (nameDialCodeTextBox.Text == string.Empty)
                    {
                        MessageBox.Show(Language.GetTranslation("config.errordialcodename"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Utilities.SetError(nameDialCodeTextBox, nameMediaCodeLabel);
                        return false;
                    }

                    Utilities.ClearError(successMediaTextBox, succeessMediaLabel);
                    // This box is empty both when no prompt was picked and when the stored prompt
                    // was missing at load. A missing stored file therefore blocks the save until a
                    // new prompt is uploaded.
                    if (successMediaTextBox.Text == string.Empty)
                    {
                        MessageBox.Show(Language.GetTranslation("config.errorsuccessfile"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Utilities.SetError(successMediaTextBox, succeessMediaLabel);
                        return false;
                    }

                    Utilities.ClearError(failedMediaTextBox, failedMediaLabel);
                    if (failedMediaTextBox.Text == string.Empty)
                    {
                        MessageBox.Show(Language.GetTranslation("config.errorfailedfile"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Utilities.SetError(failedMediaTextBox, failedMediaLabel);
                        return false;
                    }

                    Utilities.ClearError(wakeDrComboBox, dummyLabel);
                    Utilities.ClearError(hotelIvrComboBox, dummyLabel);
                    // The wake-up route and the guest IVR must be different DNs. The comparison is
                    // by reference on the selected objects, both of which come from the same
                    // GetIVRs array.
                    if (wakeDrComboBox.SelectedItem != null && hotelIvrComboBox.SelectedItem != null &&
                        (wakeDrComboBox.SelectedItem as GenericComboItem).value as DN == (hotelIvrComboBox.SelectedItem as GenericComboItem).value as DN)
                    {
                        MessageBox.Show(Language.GetTranslation("config.errorforbiddendr"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Utilities.SetError(wakeDrComboBox, dummyLabel);
                        Utilities.SetError(hotelIvrComboBox, dummyLabel);
                        return false;
                    }
                }

                // oldValue is reused as the out target of every SaveParameter call, so it always
                // holds the value from the most recent call.
                string oldValue;

                PhoneSystem ps = PhoneSystem.Root;
                // serviceRestartNeeded only decides whether the document is written back at the
                // end. The restart itself depends on restartSrv or on the service not running.
                bool serviceRestartNeeded = false;
                bool groupsChanged = false;

                // confFile is reused below as the target path of each media prompt.
                string confFile = Path.Combine(Utilities.AppDataPath, Utilities.ConfFile);

                // Open the file for write without locking other processes
                confDoc = new XmlDocument();
                // The stream stays open until the end of the save. Both this method and
                // SaveMiniBarCodes write through it, so it must not be closed before those writes.
                // FileShare.ReadWrite lets the service keep the file open at the same time.
                confStream = System.IO.File.Open(confFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                // After Load the stream position is at the end of the old content. This is why
                // every later write truncates it first.
                confDoc.Load(confStream);

                XmlNode cfgNode = confDoc.SelectSingleNode("appSettings/Hotel_Service_Module");

                cfgProt = null;
                bool restartSrv = false;

                // Save the PMS IP
                if ((SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value) == SuppProtocols.TCXPMS)
                {
                    // For TCXPMS the IP goes only to the tCXPMSIP parameter. The file is not
                    // changed and restartSrv is not set by this branch.
                    SaveParameter(ParameterDefinitions.tCXPMSIP, ipPmsTextBox.Text.Trim(), ps, out oldValue);
                }
                else
                {
                    // ipNode is looked up again in the freshly loaded document, because the nodes
                    // found in OnLoad belonged to a different document instance.
                    XmlNode ipNode = cfgNode.SelectSingleNode("ip_pms");
                    // A null Tag means ip_pms was absent when the page loaded. In that case the
                    // element is never written, which avoids dereferencing a missing node. After a
                    // write, the Tag is updated so a second Apply does not restart the service
                    // again.
                    if (ipPmsTextBox.Tag != null && ipPmsTextBox.Tag.ToString() != ipPmsTextBox.Text.Trim())
                    {
                        ipPmsTextBox.Tag = ipNode.InnerText = ipPmsTextBox.Text.Trim();
                        restartSrv = true;
                    }
                }

                // Save the PMS port
                XmlNode portNode = cfgNode.SelectSingleNode("port_pms");
                // The port follows the same rule as the IP. It is written only if port_pms existed
                // at load and the trimmed text differs, and a write forces a service restart.
                if (portPmsTextBox.Tag != null && portPmsTextBox.Tag.ToString() != portPmsTextBox.Text.Trim())
                {
                    portPmsTextBox.Tag = portNode.InnerText = portPmsTextBox.Text.Trim();
                    restartSrv = true;
                }

                // Save the wake up DR
                if (wakeDrComboBox.Items.Count > 0)
                {
                    // The Tag holds the index selected at load, or -1 if no IVR matched. Only a
                    // real change of selection writes wakeup_DR and marks the service for a
                    // restart.
                    if (wakeDrComboBox.SelectedItem != null && ((int)wakeDrComboBox.Tag) != wakeDrComboBox.SelectedIndex)
                    {
                        // This assumes the wakeup_DR element exists in Hotel_Service_Module. If it
                        // is missing, SelectSingleNode returns null and the save ends in the catch
                        // block.
                        cfgNode.SelectSingleNode("wakeup_DR").InnerText = ((wakeDrComboBox.SelectedItem as GenericComboItem).value as IVR).Number;
                        wakeDrComboBox.Tag = wakeDrComboBox.SelectedIndex;
                        // The wake-up route is saved with forceSave, so the parameter is written
                        // even when its value already matches. This step is reached only when the
                        // selected index differs from the one recorded at load.
                        SaveParameter(ParameterDefinitions.WakeupDR, cfgNode.SelectSingleNode("wakeup_DR").InnerText, ps, out oldValue, true);
                        serviceRestartNeeded = true;
                    }
                }

                // The protocol element receives the enum name, for example "Fidelio", which is the
                // form Utilities.CurrentProtocol.ToString() produces.
                cfgProt = cfgNode.SelectSingleNode("protocol");
                // The Tag holds the protocol that was active at load or at the last save. A
                // different selection updates the shared current protocol and the file, and
                // triggers a restart.
                if ((((SuppProtocols)(protocolComboBox.Tag)) != (SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value)))
                {
                    Utilities.CurrentProtocol = (SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value);
                    cfgProt.InnerText = Utilities.CurrentProtocol.ToString();
                    protocolComboBox.Tag = Utilities.CurrentProtocol;
                    restartSrv = true;
                }

                // _groupsStr stays null until the group dialog returns, so groups are rewritten
                // only after the user has picked them.
                if (_groupsStr != null)
                {
                    // SaveGroups edits confDoc in memory and reports whether anything changed. The
                    // change reaches the disk only through the write near the end of this method.
                    groupsChanged = Utilities.SaveGroups(_groupsStr, confDoc);
                    // Taken together, these nested checks set serviceRestartNeeded whenever
                    // groupsChanged is true.
                    if (!serviceRestartNeeded)
                    {
                        if (groupsChanged)
                        {
                            serviceRestartNeeded = true;
                        }
                    }
                }

                IVR selectedHotelIvr = null;

                // Now if the check for using the hotel ivr is enabled process the IVR related parameters
                if (pbxConfigCheckBox.Checked)
                {
                    // With no hotel IVR selected, the IVR-specific steps are skipped, but the
                    // port, code, prompts and minibar settings are still saved.
                    if (hotelIvrComboBox.SelectedItem != null)
                    {
                        selectedHotelIvr = (hotelIvrComboBox.SelectedItem as GenericComboItem).value as IVR;
                        SaveParameter(ParameterDefinitions.HotelIvr, selectedHotelIvr.Number, ps, out oldValue);

                        // Save the EXTERNALLINK property for the DDI
                        DNProperty externalLinkPrp = selectedHotelIvr.GetPropertyByName("EXTERNALLINK");
                        if (externalLinkPrp == null)
                        {
                            externalLinkPrp = selectedHotelIvr.CreateProperty();
                            externalLinkPrp.Name = "EXTERNALLINK";
                            externalLinkPrp.Type = PropertyType.String;
                        }

                        // The property and the IVR are saved and the IVR is refreshed only when
                        // the URL differs, so an unchanged port causes no write on the phone
                        // system.
                        if (externalLinkPrp.Value != "http://localhost:" + localPortIvrTextBox.Text.Trim())
                        {
                            externalLinkPrp.Value = "http://localhost:" + localPortIvrTextBox.Text.Trim();
                            externalLinkPrp.Save();

                            selectedHotelIvr.Save();
                            selectedHotelIvr.Refresh();
                        }
                    }
                    
                    SaveParameter(ParameterDefinitions.HotelWebSrvPort, localPortIvrTextBox.Text.Trim(), ps, out oldValue);
                    SaveParameter(ParameterDefinitions.HotelAccessCode, nameDialCodeTextBox.Text.Trim(), ps, out oldValue);

                    // The prompt's target is the media folder under AppDataPath plus the shown
                    // file name. For example, a Text of ok.wav gives AppDataPath, then MediaFiles,
                    // then ok.wav.
                    confFile = Path.Combine(Path.Combine(Utilities.AppDataPath, Utilities.MediaFiles), successMediaTextBox.Text);
                    // The prompt is copied into the media folder when the stored path changed, or
                    // when the target is missing or a file of the same name was uploaded, and the
                    // picked source still exists. oldValue now holds the previous stored path, so
                    // that old copy is deleted before the new one is copied in.
                    if (SaveParameter(ParameterDefinitions.HotelSuccFile, confFile, ps, out oldValue) ||
                        ((!File.Exists(confFile) || successMediaTextBox.Tag.ToString() != confFile) && File.Exists(successMediaTextBox.Tag.ToString())))
                    {
                        // For example, if ok.wav is uploaded again, the parameter is unchanged, so
                        // SaveParameter returns false. The Tag then points into the temp folder
                        // and differs from the target, so the copy runs: oldValue is the current
                        // media path, which is deleted and replaced by the upload. A failure here
                        // only shows a message, and the save continues and can still return true.
                        try
                        {
                            // oldValue is the old parameter value from SaveParameter. It can be
                            // empty when nothing was stored before, and File.Exists is false for
                            // an empty path.
                            if(File.Exists(oldValue))
                            {
                                File.Delete(oldValue);
                            }
                            // The third argument allows overwriting, so an existing file with the
                            // target name is replaced.
                            File.Copy(successMediaTextBox.Tag.ToString(), confFile, true);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    // The failed prompt uses the same media folder, so a file name equal to the
                    // success prompt's would share one target path.
                    confFile = Path.Combine(Path.Combine(Utilities.AppDataPath, Utilities.MediaFiles), failedMediaTextBox.Text);
                    // This follows the same rule as the success prompt. The copy happens on a path
                    // change, a missing target or an upload of the same name, and the old copy
                    // named by oldValue is removed first.
                    if (SaveParameter(ParameterDefinitions.HotelFailFile, confFile, ps, out oldValue) ||
                        ((!File.Exists(confFile) || failedMediaTextBox.Tag.ToString() != confFile) && File.Exists(failedMediaTextBox.Tag.ToString())))
                    {
                        try
                        {
                            if (File.Exists(oldValue))
                            {
                                File.Delete(oldValue);
                            }
                            // Here too the copy overwrites the target and takes its source from
                            // the Tag, which is either the temp-folder upload or the previously
                            // stored path.
                            File.Copy(failedMediaTextBox.Tag.ToString(), confFile, true);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    // Save minibar parameters
                    SaveParameter(ParameterDefinitions.UseMinibar, minibarCheckBox.Checked ? "1" : "0", ps, out oldValue);
                    // The direction and the item list are saved only while the minibar is on.
                    // Turning it off stores "0" and leaves the old direction and items in place.
                    if (minibarCheckBox.Checked)
                    {
                        // The enum name stored here, for example "CodeToNumofItems", is the string
                        // OnLoad compares against to pick the direction.
                        SaveParameter(ParameterDefinitions.MinibarDirect, ((MinibarDirection)(readDirComboBox.SelectedItem as GenericComboItem).value).ToString(), ps, out oldValue);
                        // This must run after UseMinibar is saved just above. SaveMiniBarCodes
                        // flips the stored value between "1" and "2", and the service watches for
                        // that change. If the order were reversed, the plain "1" would overwrite
                        // the flipped value.
                        if (SaveMiniBarCodes(confDoc, ps, confStream))
                        {
                            // SaveMiniBarCodes has already truncated and rewritten the file
                            // whenever it returns true. Clearing the flag keeps the block further
                            // down from writing the same document a second time unless restartSrv
                            // asks for it.
                            serviceRestartNeeded = false; //it will be set in case of minibar item change
                        }
                    }
                }
                // This sits outside the PBX branch, so turning the section off is still saved, as
                // "0".
                SaveParameter(ParameterDefinitions.EnDialCode, pbxConfigCheckBox.Checked ? "1" : "0", ps, out oldValue);

                if (restartSrv || serviceRestartNeeded)
                {
                    // Truncating first matters because the stream still points past the content
                    // that was loaded. Without it, a shorter document would be written after the
                    // old bytes, or would leave stale bytes at the tail. SetLength(0) also moves
                    // the position back to 0.
                    confStream.SetLength(0);
                    confDoc.Save(confStream);
                }
                    
                // The stream is closed before GroupChanged is toggled and the service is
                // restarted. The second Close in finally has no further effect on an already
                // closed stream.
                confStream.Close();

                // GroupChanged is toggled only after the file has been written and closed.
                if (groupsChanged)
                {
                    Parameter cgP = ps.GetParameterByName(ParameterDefinitions.GroupChanged.Name);
                    string gChanged = "1";
                    if (cgP != null)
                    {
                        // GroupChanged alternates between "1" and "2", so every save that changes
                        // the groups produces a new value. If the parameter is missing it starts
                        // at "1". For example, "1" becomes "2", and "2" or anything else becomes
                        // "1".
                        gChanged = (cgP.Value == "1" ? "2" : "1");
                    }

                    SaveParameter(ParameterDefinitions.GroupChanged, gChanged, ps, out oldValue);
                } 

                // The service is restarted on connection or protocol changes, and also whenever it
                // is not running, even if nothing changed.
                if (restartSrv || !Utilities.IsSrvRunning())
                {
                    Utilities.RestartHotelServ();
                }
               
            }
            catch (Exception ex)
            {
                // Parameters saved before the exception keep their new values, while the in-memory
                // document changes are not written.
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // The stream is closed on every path, including validation returns, where it is
                // still null, and exceptions.
                if (confStream != null)
                {
                    confStream.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// The main form is expected three parents up. If the chain ends elsewhere, nothing happens
        /// and this page stays shown.
        /// </summary>
        private void GoHome()
        {
            // Also load the rooms grid
            PhoneSysMainForm parentForm = Parent.Parent.Parent as PhoneSysMainForm;

            if (parentForm != null)
            {
                RoomsCtrl currentCtrl = new RoomsCtrl(NodeType.AllRooms, parentForm);

                // The new rooms control replaces this page inside the parent panel.
                Utilities.ControlToPanel(base.Parent as Panel, currentCtrl);
            }
        }

        /// <summary>
        /// Two IPs are kept in memory, one for the 3CX PMS and one for the file-based protocols.
        /// Switching protocols swaps the text box between them, so no edit is lost before saving.
        /// </summary>
        private void protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For example, if the page loads with Fidelio, _prevProtocol is None and the box takes
            // _ipPmsFidelio. If the user edits it and switches to TCXPMS, the edited text goes
            // into _ipPmsFidelio and the box shows _ipPms3cx, or the loopback fallback if that is
            // empty. Switching back stores that value in _ipPms3cx.
            switch ((SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value))
            {
                case SuppProtocols.TCXPMS:
                    {
                        // The box holds the file-based IP only when a protocol was shown before;
                        // at load it holds the designer default.
                        if (_prevProtocol != SuppProtocols.None)
                        {
                            _ipPmsFidelio = ipPmsTextBox.Text;
                        }
                        ipPmsTextBox.Text = _ipPms3cx;
                        break;
                    }
                case SuppProtocols.Fidelio:
                case SuppProtocols.LodgicLink:
                    {
                        // The box holds the 3CX IP only when the previous selection was TCXPMS.
                        // Switching between two file-based protocols keeps the shared value.
                        if (_prevProtocol == SuppProtocols.TCXPMS)
                        {
                            _ipPms3cx = ipPmsTextBox.Text;
                        }

                        // Restore the previously set IP
                        ipPmsTextBox.Text = _ipPmsFidelio;
                        break;
                    }
            }

            // The stored value is updated after the swap, so the next change knows which protocol
            // the box now shows.
            _prevProtocol = (SuppProtocols)((protocolComboBox.SelectedItem as GenericComboItem).value);
            
            // An empty box falls back to the loopback address, matching the designer default.
            if(ipPmsTextBox.Text.Trim() == string.Empty)
                ipPmsTextBox.Text = "127.0.0.1";
        }

        private void selectGrpButton_Click(object sender, System.EventArgs e)
        {
            // The dialog receives this page, so it can call GroupsSelected back, along with the
            // current selection, which is null before the first pick.
            SelectGroups selectGrpForm = new SelectGroups(this, _groupsStr);
            selectGrpForm.ShowDialog();
        }

        /// <summary>
        /// This is called back by the SelectGroups dialog. The stored string is applied on the next
        /// save.
        /// </summary>
        public void GroupsSelected(string groups)
        {
            _groupsStr = groups;
            // Unlike the load path, the string is shown exactly as the dialog returned it, with no
            // __MANAGEMENT__ replacement.
            selectedGrpsLabel.Text = _groupsStr;
        }

        #region Media file selected

        /// <summary>
        /// Both browse buttons share this handler. Only the success button's dialog is remembered,
        /// and browseDlg_FileOk uses it to decide which prompt box receives the upload.
        /// </summary>
        private void mediaButton_Click(object sender, EventArgs e)
        {
            // A new dialog is created on each click. Its upload size is capped by
            // Utilities.MaxFileSize, and only one file can be picked.
            OpenFileDialog promptDlg = new OpenFileDialog();
            promptDlg.Multiselect = false;
            promptDlg.MaxFileSize = Utilities.MaxFileSize;
            if (sender as Button == successMediaButton)
            {
                _successPromptDlg = promptDlg;
            }

            promptDlg.Title = Language.GetTranslation("Choose a file");
            promptDlg.FileOk += new CancelEventHandler(browseDlg_FileOk);

            promptDlg.ShowDialog();
        }

        /// <summary>
        /// The upload is saved under its bare file name in the temp folder. The Tag then points
        /// there until SaveData copies the file into the media folder. Empty uploads are ignored.
        /// </summary>
        private void browseDlg_FileOk(object sender, CancelEventArgs e)
        {
            // Only the first posted file is used. With no file, or with zero bytes, neither box is
            // changed.
            OpenFileDialog dlg = (OpenFileDialog)sender;
            string fileName = string.Empty;
            if (dlg.Files.Count > 0)
            {
                HttpPostedFileHandle file = (HttpPostedFileHandle)(dlg.Files[0]);

                if (file.ContentLength > 0)
                {
                    // GetFileName strips any client-side folder part, so only the bare name is
                    // kept and shown.
                    string fileNameSimple = Path.GetFileName(file.PostedFileName);
                    fileName = Path.Combine(Path.GetTempPath(), fileNameSimple);
                    // A later upload with the same name overwrites the earlier temp copy.
                    file.SaveAs(fileName);
                    if (dlg == _successPromptDlg)
                    {
                        successMediaTextBox.Text = fileNameSimple;
                        successMediaTextBox.Tag = fileName;
                    }
                    else
                    {
                        failedMediaTextBox.Text = fileNameSimple;
                        failedMediaTextBox.Tag = fileName;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// This creates the parameter on first use and writes it only if the value differs, unless
        /// forceSave[0] is true. oldValue returns the previous value, or empty if reading it
        /// failed. The return value is true only when something was saved.
        /// </summary>
        private bool SaveParameter(ParameterObj prmObj, string prmValue, PhoneSystem ps, out string oldValue, params bool[] forceSave)
        {
            // oldValue is set to empty first so that the out value is defined even when the lookup
            // throws.
            oldValue = string.Empty;
            try
            {
                Parameter prm = ps.GetParameterByName(prmObj.Name);

                if (prm == null)
                {
                    // A missing parameter is created with the type, name and description from its
                    // definition before it gets its first value.
                    prm = ps.CreateParameter();
                    prm.Type = prmObj.ParamType;
                    prm.Name = prmObj.Name;
                    prm.Description = prmObj.Description;
                }

                oldValue = prm.Value;

                // && binds tighter than ||, so this reads as "value differs, or forceSave has a
                // first element that is true".
                if (!prm.Value.Equals(prmValue) || (forceSave.Length > 0) && forceSave[0])
                {
                    // Modify the default parameters
                    prm.Value = prmValue;
                    prm.Save();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported here and false is returned, so callers such as the media
                // copy simply see "not saved".
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error: " + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// A missing parameter or a failed read gives an empty string, never null.
        /// </summary>
        private string GetParameterValue(string prmName, PhoneSystem ps)
        {
            try
            {
                // The value is returned exactly as stored, untrimmed, so callers that compare
                // flags trim it themselves.
                Parameter prm = ps.GetParameterByName(prmName);

                if (prm != null)
                {
                    return prm.Value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error: " + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        /// <summary>
        /// Each control in the collection is passed to DisableControl with the same flag, which
        /// recurses into nested containers.
        /// </summary>
        public static void DisableControls(ControlCollection controlArr, bool disable)
        {
            foreach (Control ctrltemp in controlArr)
            {
                DisableControl(ctrltemp, disable);
            }
        }

        /// <summary>
        /// With no flag, or with true, the control is disabled. Only an explicit false enables it.
        /// Containers pass the state down to their children instead of being recoloured themselves.
        /// </summary>
        public static void DisableControl(Control ctrl, params bool[] disable)
        {
            bool enable;
            Color foreColor;
            Color backColor;
            // For example, DisableControl(box, false) enables the box with black text on white,
            // while DisableControl(box) or DisableControl(box, true) disables it with the system's
            // dark-on-light colours.
            if (disable.Length > 0 && !disable[0])
            {
                enable = true;
                foreColor = Color.Black;
                backColor = Color.White;
            }
            else
            {
                enable = false;
                foreColor = SystemColors.ControlDark;
                backColor = SystemColors.ControlLight;
            }
            ctrl.Enabled = enable;
            // A container passes !enable, which is the original disable meaning, down to its
            // children, so the whole subtree gets the same state.
            if (ctrl.Controls.Count > 0)
            {

                DisableControls(ctrl.Controls, !enable);
            }
            else
            {
                // Labels and text-bearing checkboxes and radio buttons change their text colour.
                // Picture boxes and buttons keep their colours. Input controls such as text boxes,
                // combo boxes, list boxes and checkboxes without text change their background
                // instead.
                if (ctrl is Label)
                {
                    ctrl.ForeColor = foreColor;
                }
                else if (!(ctrl is PictureBox || ctrl is Button))
                {
                    if ((ctrl is RadioButton) || ((ctrl is CheckBox) && ((ctrl as CheckBox).Text != string.Empty)))
                    {
                        ctrl.ForeColor = foreColor;
                    }
                    else
                    {
                        ctrl.BackColor = backColor;
                    }
                }
            }
        }

        private void pbxConfigCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The whole PBX group box follows the checkbox. The minibar group box is a separate
            // container and is handled below.
            DisableControls(pbxConfigGroupBox.Controls, !pbxConfigCheckBox.Checked);
            // Turning the PBX section off also clears and locks the minibar, because minibar
            // settings are saved only inside the PBX branch of SaveData.
            if (!(sender as CheckBox).Checked)
            {
                // Checking the box again does not restore the minibar. Its checkbox is only
                // re-enabled, and the user has to tick it again.
                minibarCheckBox.Checked = false;
                DisableControls(mbConfigGroupBox.Controls, !minibarCheckBox.Checked);
            }
            minibarCheckBox.Enabled = (sender as CheckBox).Checked;
        }

        private void minibarCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The list, inputs and direction box are enabled only while the minibar checkbox is
            // ticked.
            DisableControls(mbConfigGroupBox.Controls, !minibarCheckBox.Checked);
        }


        /// <summary>
        /// This rewrites minibarItems only when the section is missing, the item count differs, or
        /// an item has no node with the same name and code. A write also flips UseMinibar so that
        /// the service notices it. The return value tells whether the file was written.
        /// </summary>
        private bool SaveMiniBarCodes(XmlDocument doc, PhoneSystem ps, Stream confStream)
        {
            bool forceSave = false;

            XmlNode appSettNode = doc.SelectSingleNode("appSettings");
            // The appSettings element is assumed to exist. Only minibarItems is created when it is
            // missing.
            XmlNode miniBarItemsNode = appSettNode.SelectSingleNode("minibarItems");
            if (miniBarItemsNode == null)
            {
                miniBarItemsNode = appSettNode.AppendChild(doc.CreateElement("minibarItems"));
                forceSave = true;
            }

            // Equal counts alone do not prove equality, so the loop below still checks each item.
            if (minibarListBox.Items.Count != miniBarItemsNode.ChildNodes.Count )
            {
                forceSave = true;
            }

            if (!forceSave)
            {
                // If same number of items just verify that each item in the list has the same code and name
                foreach (object itm in minibarListBox.Items)
                {
                    if (itm is MinibarItem)
                    {
                        if (FindMinibarNode(miniBarItemsNode, itm as MinibarItem) == null)
                        {
                            forceSave = true;
                            break;
                        }
                    }
                }
            }

            if (forceSave)
            {
                // XmlElement.RemoveAll drops the attributes of minibarItems as well as all its
                // child items.
                miniBarItemsNode.RemoveAll();

                foreach (object itm in minibarListBox.Items)
                {
                    if (itm is MinibarItem)
                    {
                        // After RemoveAll, this check drops list entries that repeat an earlier
                        // name and code.
                        if (FindMinibarNode(miniBarItemsNode, itm as MinibarItem) == null)
                        {
                            // Each item is written as an item element with name and id attributes,
                            // the same form OnLoad reads.
                            XmlElement newNode = doc.CreateElement("item");
                            newNode.SetAttribute("name", (itm as MinibarItem).prodName);
                            newNode.SetAttribute("id", (itm as MinibarItem).prodCode);
                            miniBarItemsNode.AppendChild(newNode);
                        }
                    }
                }

                // This is the same stream SaveData opened, truncated before writing. SaveData can
                // write the document again later if restartSrv is set.
                confStream.SetLength(0);
                doc.Save(confStream);

                // Modify the use minibar parameter to be detected by the service
                Parameter prm = ps.GetParameterByName(ParameterDefinitions.UseMinibar.Name);
                // For example, a stored "1" becomes "2" and a "2" becomes "1". Any other value is
                // saved unchanged.
                if (prm.Value.Equals("1"))
                {
                    prm.Value = "2";
                }
                else if (prm.Value.Equals("2"))
                {
                    prm.Value = "1";
                }
                prm.Save();
            }

            return forceSave;
        }

        // Looks for an item node with the same name and code
        private static XmlNode FindMinibarNode(XmlNode itemsNode, MinibarItem item)
        {
            // The first item element whose name and id both match exactly, with case counting, is
            // returned. Other nodes and elements missing an attribute never match.
            foreach (XmlNode node in itemsNode.ChildNodes)
            {
                if (node.Name == "item" && node.Attributes != null &&
                    node.Attributes["name"] != null && node.Attributes["name"].Value == item.prodName &&
                    node.Attributes["id"] != null && node.Attributes["id"].Value == item.prodCode)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// A product code must pass NumericRegExp and must not already be in the list. The name may
        /// be empty.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            // The code is trimmed before the duplicate check and the numeric check, so " 12 " and
            // "12" count as the same code.
            string prodCode = prodCodeTextBox.Text.Trim();
            Utilities.ClearError(prodCodeTextBox, prodCodeLabel);
            bool duplicated = false;
            // Duplicates are detected by code only. Two products may share a name.
            foreach (object itm in minibarListBox.Items)
            {
                if (itm is MinibarItem)
                {
                    if ((itm as MinibarItem).prodCode.Equals(prodCode))
                    {
                        duplicated = true;
                        break;
                    }
                }
            }
            if (duplicated)
            {
                Utilities.SetError(prodCodeTextBox, prodCodeLabel);
                MessageBox.Show(Language.GetTranslation("config.errorduplicatembcode"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            else if (Utilities.NumericRegExp.IsMatch(prodCode))
            {
                // The name is stored trimmed and may be empty. The inputs are cleared only after a
                // successful add, so a rejected code stays in its box for correction.
                minibarListBox.Items.Add(new MinibarItem(prodNameTextBox.Text.Trim(), prodCodeTextBox.Text.Trim()));
                prodNameTextBox.Text = string.Empty;
                prodCodeTextBox.Text = string.Empty;
            }
            else
            {
                Utilities.SetError(prodCodeTextBox, prodCodeLabel);
                MessageBox.Show(Language.GetTranslation("config.errormbcodename"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void remButton_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing. With several selected, all of them are
            // removed.
            if (minibarListBox.SelectedItem != null)
            {
                // Removing an item changes SelectedItems, so the loop always takes the first entry
                // until none are left.
                while (minibarListBox.SelectedItems.Count > 0)
                {
                    minibarListBox.Items.Remove(minibarListBox.SelectedItems[0]);
                }
            }
        }

        #region Download config file
        private void saveConfigButton_Click(object sender, EventArgs e)
        {
            // The target _self opens the download in the same window. The gateway reference routes
            // the request to this component's ProcessRequest under the action GenConfFile.
            LinkParameters lk = new LinkParameters();
            lk.Target = "_self";
            Link.Open(new GatewayReference(this, "GenConfFile"), lk);
        }

        /// <summary>
        /// This streams the settings file as an attachment. Spaces in the file name are replaced by
        /// underscores for the header, and Expires -1 stops caching.
        /// </summary>
        void IGatewayComponent.ProcessRequest(IContext objContext, string strAction)
        {
            string filePath = Path.Combine(Utilities.AppDataPath, Utilities.ConfFile);
            objContext.HttpContext.Response.ContentType = "config file";
            // For example, a file named my settings.xml is sent as my_settings.xml.
            string fileName = Path.GetFileName(filePath).Replace(" ", "_");
            objContext.HttpContext.Response.AddHeader("content-disposition", "attachment; filename=" + fileName);

            // Write the file to the Response
            objContext.HttpContext.Response.WriteFile(filePath);
            // Expires -1 marks the response as already expired, so each click fetches the current
            // file.
            objContext.HttpContext.Response.Expires = -1;
        }
        #endregion
        #endregion

        #region Designer generated code

        /// <summary>
        /// Clean up any resources used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// components owns toolTip1, so the tool tip is released here together with the page.
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle1 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle2 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle3 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle4 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle5 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle6 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle7 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle8 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle9 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle10 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle11 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle12 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            this.ipPmsLabel = new Gizmox.WebGUI.Forms.Label();
            this.portPmsLabel = new Gizmox.WebGUI.Forms.Label();
            this.configGroupBox = new Gizmox.WebGUI.Forms.GroupBox();
            this.pictureBox3 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox2 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox1 = new Gizmox.WebGUI.Forms.PictureBox();
            this.confHelpLabel = new Gizmox.WebGUI.Forms.Label();
            this.dummyLabel = new Gizmox.WebGUI.Forms.Label();
            this.selectedGrpsLabel = new Gizmox.WebGUI.Forms.Label();
            this.selectGrpButton = new Gizmox.WebGUI.Forms.Button();
            this.displayLGrpLabel = new Gizmox.WebGUI.Forms.Label();
            this.protocolComboBox = new Gizmox.WebGUI.Forms.ComboBox();
            this.protocolLabel = new Gizmox.WebGUI.Forms.Label();
            this.portPmsTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.ipPmsTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.wakeDrLabel = new Gizmox.WebGUI.Forms.Label();
            this.wakeDrComboBox = new Gizmox.WebGUI.Forms.ComboBox();
            this.okButton = new Gizmox.WebGUI.Forms.Button();
            this.buttonsPanel = new Gizmox.WebGUI.Forms.Panel();
            this.saveConfigButton = new Gizmox.WebGUI.Forms.Button();
            this.applyButton = new Gizmox.WebGUI.Forms.Button();
            this.cancelButton = new Gizmox.WebGUI.Forms.Button();
            this.pbxConfigGroupBox = new Gizmox.WebGUI.Forms.GroupBox();
            this.pictureBox8 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox7 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox6 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox5 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox4 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pbxConfigHlpLabel = new Gizmox.WebGUI.Forms.Label();
            this.hotelIvrComboBox = new Gizmox.WebGUI.Forms.ComboBox();
            this.label2 = new Gizmox.WebGUI.Forms.Label();
            this.failedMediaButton = new Gizmox.WebGUI.Forms.Button();
            this.successMediaButton = new Gizmox.WebGUI.Forms.Button();
            this.failedMediaTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.successMediaTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.nameDialCodeTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.localPortIvrTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.failedMediaLabel = new Gizmox.WebGUI.Forms.Label();
            this.succeessMediaLabel = new Gizmox.WebGUI.Forms.Label();
            this.nameMediaCodeLabel = new Gizmox.WebGUI.Forms.Label();
            this.localPortIvrLabel = new Gizmox.WebGUI.Forms.Label();
            this.pbxConfigCheckBox = new Gizmox.WebGUI.Forms.CheckBox();
            this.minibarCheckBox = new Gizmox.WebGUI.Forms.CheckBox();
            this.mbConfigGroupBox = new Gizmox.WebGUI.Forms.GroupBox();
            this.pictureBox11 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox10 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox9 = new Gizmox.WebGUI.Forms.PictureBox();
            this.mbConfigHlpLabel = new Gizmox.WebGUI.Forms.Label();
            this.readDirectionLabel = new Gizmox.WebGUI.Forms.Label();
            this.readDirComboBox = new Gizmox.WebGUI.Forms.ComboBox();
            this.minibarListBox = new Gizmox.WebGUI.Forms.ListBox();
            this.remButton = new Gizmox.WebGUI.Forms.Button();
            this.addButton = new Gizmox.WebGUI.Forms.Button();
            this.prodCodeTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.prodNameTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.prodCodeLabel = new Gizmox.WebGUI.Forms.Label();
            this.prodNameLabel = new Gizmox.WebGUI.Forms.Label();
            this.wakeUpDrgroupBox = new Gizmox.WebGUI.Forms.GroupBox();
            this.pictureBox12 = new Gizmox.WebGUI.Forms.PictureBox();
            this.wakeUpDrHelpLabel = new Gizmox.WebGUI.Forms.Label();
            this.toolTip1 = new Gizmox.WebGUI.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // ipPmsLabel
            // 
            this.ipPmsLabel.Location = new System.Drawing.Point(20, 50);
            this.ipPmsLabel.Name = "ipPmsLabel";
            this.ipPmsLabel.Size = new System.Drawing.Size(265, 16);
            this.ipPmsLabel.TabIndex = 0;
            this.ipPmsLabel.Text = "config.confgrp.ippms";
            // 
            // portPmsLabel
            // 
            this.portPmsLabel.Location = new System.Drawing.Point(20, 72);
            this.portPmsLabel.Name = "portPmsLabel";
            this.portPmsLabel.Size = new System.Drawing.Size(265, 16);
            this.portPmsLabel.TabIndex = 1;
            this.portPmsLabel.Text = "config.confgrp.portpms";
            // 
            // configGroupBox
            // 
            this.configGroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.configGroupBox.Controls.Add(this.pictureBox3);
            this.configGroupBox.Controls.Add(this.pictureBox2);
            this.configGroupBox.Controls.Add(this.pictureBox1);
            this.configGroupBox.Controls.Add(this.confHelpLabel);
            this.configGroupBox.Controls.Add(this.dummyLabel);
            this.configGroupBox.Controls.Add(this.selectedGrpsLabel);
            this.configGroupBox.Controls.Add(this.selectGrpButton);
            this.configGroupBox.Controls.Add(this.displayLGrpLabel);
            this.configGroupBox.Controls.Add(this.protocolComboBox);
            this.configGroupBox.Controls.Add(this.protocolLabel);
            this.configGroupBox.Controls.Add(this.portPmsTextBox);
            this.configGroupBox.Controls.Add(this.ipPmsTextBox);
            this.configGroupBox.Controls.Add(this.portPmsLabel);
            this.configGroupBox.Controls.Add(this.ipPmsLabel);
            this.configGroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
            this.configGroupBox.Location = new System.Drawing.Point(5, 109);
            this.configGroupBox.Name = "configGroupBox";
            this.configGroupBox.Size = new System.Drawing.Size(822, 144);
            this.configGroupBox.TabIndex = 1;
            this.configGroupBox.Text = "config.confgrp.title";
            // 
            // pictureBox3
            // 
            iconResourceHandle1.File = "help3.png";
            this.pictureBox3.Image = iconResourceHandle1;
            this.pictureBox3.Location = new System.Drawing.Point(478, 94);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(22, 17);
            this.pictureBox3.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox3.TabIndex = 4;
            this.pictureBox3.Text = "config.confgrp.protocolIButton";
            // 
            // pictureBox2
            // 
            iconResourceHandle2.File = "help3.png";
            this.pictureBox2.Image = iconResourceHandle2;
            this.pictureBox2.Location = new System.Drawing.Point(478, 69);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(22, 17);
            this.pictureBox2.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.Text = "config.confgrp.portpmsIButton";
            // 
            // pictureBox1
            // 
            iconResourceHandle3.File = "help3.png";
            this.pictureBox1.Image = iconResourceHandle3;
            this.pictureBox1.Location = new System.Drawing.Point(478, 46);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(22, 17);
            this.pictureBox1.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.Text = "config.confgrp.ippmsIButton";
            // 
            // confHelpLabel
            // 
            this.confHelpLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.confHelpLabel.Location = new System.Drawing.Point(6, 16);
            this.confHelpLabel.Name = "confHelpLabel";
            this.confHelpLabel.Size = new System.Drawing.Size(796, 27);
            this.confHelpLabel.TabIndex = 5;
            this.confHelpLabel.Text = "config.confgrp.hlpllbl";
            // 
            // dummyLabel
            // 
            this.dummyLabel.Location = new System.Drawing.Point(625, 61);
            this.dummyLabel.Name = "dummyLabel";
            this.dummyLabel.Size = new System.Drawing.Size(100, 23);
            this.dummyLabel.TabIndex = 9;
            this.dummyLabel.Text = "label3";
            this.dummyLabel.Visible = false;
            // 
            // selectedGrpsLabel
            // 
            this.selectedGrpsLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.selectedGrpsLabel.Location = new System.Drawing.Point(413, 114);
            this.selectedGrpsLabel.Name = "selectedGrpsLabel";
            this.selectedGrpsLabel.Size = new System.Drawing.Size(403, 23);
            this.selectedGrpsLabel.TabIndex = 8;
            this.selectedGrpsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectGrpButton
            // 
            this.selectGrpButton.Location = new System.Drawing.Point(291, 112);
            this.selectGrpButton.Name = "selectGrpButton";
            this.selectGrpButton.Size = new System.Drawing.Size(116, 23);
            this.selectGrpButton.TabIndex = 6;
            this.selectGrpButton.Text = "config.selectgrpbutton";
            this.selectGrpButton.Click += new System.EventHandler(this.selectGrpButton_Click);
            // 
            // displayLGrpLabel
            // 
            this.displayLGrpLabel.Location = new System.Drawing.Point(20, 116);
            this.displayLGrpLabel.Name = "displayLGrpLabel";
            this.displayLGrpLabel.Size = new System.Drawing.Size(265, 19);
            this.displayLGrpLabel.TabIndex = 6;
            this.displayLGrpLabel.Text = "config.displaygroups";
            // 
            // protocolComboBox
            // 
            this.protocolComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.protocolComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
            this.protocolComboBox.Location = new System.Drawing.Point(291, 90);
            this.protocolComboBox.Name = "protocolComboBox";
            this.protocolComboBox.Size = new System.Drawing.Size(181, 21);
            this.protocolComboBox.TabIndex = 5;
            this.protocolComboBox.SelectedIndexChanged += new System.EventHandler(this.protocolComboBox_SelectedIndexChanged);
            // 
            // protocolLabel
            // 
            this.protocolLabel.Location = new System.Drawing.Point(20, 94);
            this.protocolLabel.Name = "protocolLabel";
            this.protocolLabel.Size = new System.Drawing.Size(265, 17);
            this.protocolLabel.TabIndex = 3;
            this.protocolLabel.Text = "config.protocol";
            // 
            // portPmsTextBox
            // 
            this.portPmsTextBox.Location = new System.Drawing.Point(291, 68);
            this.portPmsTextBox.Name = "portPmsTextBox";
            this.portPmsTextBox.Size = new System.Drawing.Size(181, 20);
            this.portPmsTextBox.TabIndex = 3;
            // 
            // ipPmsTextBox
            // 
            this.ipPmsTextBox.Location = new System.Drawing.Point(291, 46);
            this.ipPmsTextBox.Name = "ipPmsTextBox";
            this.ipPmsTextBox.Size = new System.Drawing.Size(181, 20);
            this.ipPmsTextBox.TabIndex = 4;
            this.ipPmsTextBox.Text = "127.0.0.1";
            // 
            // wakeDrLabel
            // 
            this.wakeDrLabel.Location = new System.Drawing.Point(20, 49);
            this.wakeDrLabel.Name = "wakeDrLabel";
            this.wakeDrLabel.Size = new System.Drawing.Size(252, 19);
            this.wakeDrLabel.TabIndex = 3;
            this.wakeDrLabel.Text = "config.confgrp.wakeupdr";
            // 
            // wakeDrComboBox
            // 
            this.wakeDrComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.wakeDrComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
            this.wakeDrComboBox.Location = new System.Drawing.Point(291, 46);
            this.wakeDrComboBox.Name = "wakeDrComboBox";
            this.wakeDrComboBox.Size = new System.Drawing.Size(181, 21);
            this.wakeDrComboBox.TabIndex = 4;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(136, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 25;
            this.okButton.Text = "okbtn";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.buttonsPanel.Controls.Add(this.saveConfigButton);
            this.buttonsPanel.Controls.Add(this.applyButton);
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Controls.Add(this.okButton);
            this.buttonsPanel.Location = new System.Drawing.Point(454, 653);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(375, 33);
            this.buttonsPanel.TabIndex = 24;
            // 
            // saveConfigButton
            // 
            this.saveConfigButton.Location = new System.Drawing.Point(3, 3);
            this.saveConfigButton.Name = "saveConfigButton";
            this.saveConfigButton.Size = new System.Drawing.Size(127, 23);
            this.saveConfigButton.TabIndex = 28;
            this.saveConfigButton.Text = "saveconfigbtn";
            this.saveConfigButton.Click += new System.EventHandler(this.saveConfigButton_Click);
            // 
            // applyButton
            // 
            this.applyButton.Location = new System.Drawing.Point(298, 3);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 27;
            this.applyButton.Text = "applybtn";
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(217, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 26;
            this.cancelButton.Text = "cancelbtn";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // pbxConfigGroupBox
            // 
            this.pbxConfigGroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.pbxConfigGroupBox.Controls.Add(this.pictureBox8);
            this.pbxConfigGroupBox.Controls.Add(this.pictureBox7);
            this.pbxConfigGroupBox.Controls.Add(this.pictureBox6);
            this.pbxConfigGroupBox.Controls.Add(this.pictureBox5);
            this.pbxConfigGroupBox.Controls.Add(this.pictureBox4);
            this.pbxConfigGroupBox.Controls.Add(this.pbxConfigHlpLabel);
            this.pbxConfigGroupBox.Controls.Add(this.hotelIvrComboBox);
            this.pbxConfigGroupBox.Controls.Add(this.label2);
            this.pbxConfigGroupBox.Controls.Add(this.failedMediaButton);
            this.pbxConfigGroupBox.Controls.Add(this.successMediaButton);
            this.pbxConfigGroupBox.Controls.Add(this.failedMediaTextBox);
            this.pbxConfigGroupBox.Controls.Add(this.successMediaTextBox);
            this.pbxConfigGroupBox.Controls.Add(this.nameDialCodeTextBox);
            this.pbxConfigGroupBox.Controls.Add(this.localPortIvrTextBox);
            this.pbxConfigGroupBox.Controls.Add(this.failedMediaLabel);
            this.pbxConfigGroupBox.Controls.Add(this.succeessMediaLabel);
            this.pbxConfigGroupBox.Controls.Add(this.nameMediaCodeLabel);
            this.pbxConfigGroupBox.Controls.Add(this.localPortIvrLabel);
            this.pbxConfigGroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
            this.pbxConfigGroupBox.Location = new System.Drawing.Point(5, 284);
            this.pbxConfigGroupBox.Name = "pbxConfigGroupBox";
            this.pbxConfigGroupBox.Size = new System.Drawing.Size(822, 166);
            this.pbxConfigGroupBox.TabIndex = 8;
            this.pbxConfigGroupBox.Text = "config.pbxconfig.title";
            // 
            // pictureBox8
            // 
            iconResourceHandle4.File = "help3.png";
            this.pictureBox8.Image = iconResourceHandle4;
            this.pictureBox8.Location = new System.Drawing.Point(478, 138);
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.Size = new System.Drawing.Size(22, 17);
            this.pictureBox8.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox8.TabIndex = 4;
            this.pictureBox8.Text = "config.pbxconfig.failmediaIButton";
            // 
            // pictureBox7
            // 
            iconResourceHandle5.File = "help3.png";
            this.pictureBox7.Image = iconResourceHandle5;
            this.pictureBox7.Location = new System.Drawing.Point(478, 115);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new System.Drawing.Size(22, 17);
            this.pictureBox7.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox7.TabIndex = 4;
            this.pictureBox7.Text = "config.pbxconfig.succfileIButton";
            // 
            // pictureBox6
            // 
            iconResourceHandle6.File = "help3.png";
            this.pictureBox6.Image = iconResourceHandle6;
            this.pictureBox6.Location = new System.Drawing.Point(478, 92);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(22, 17);
            this.pictureBox6.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox6.TabIndex = 4;
            this.pictureBox6.Text = "config.pbxconfig.dialcodeIButton";
            // 
            // pictureBox5
            // 
            iconResourceHandle7.File = "help3.png";
            this.pictureBox5.Image = iconResourceHandle7;
            this.pictureBox5.Location = new System.Drawing.Point(478, 70);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(22, 17);
            this.pictureBox5.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox5.TabIndex = 4;
            this.pictureBox5.Text = "config.pbxconfig.portivrIButton";
            // 
            // pictureBox4
            // 
            iconResourceHandle8.File = "help3.png";
            this.pictureBox4.Image = iconResourceHandle8;
            this.pictureBox4.Location = new System.Drawing.Point(478, 47);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(22, 17);
            this.pictureBox4.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox4.TabIndex = 4;
            this.pictureBox4.Text = "config.pbxconfig.ivrIButton";
            // 
            // pbxConfigHlpLabel
            // 
            this.pbxConfigHlpLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.pbxConfigHlpLabel.Location = new System.Drawing.Point(6, 16);
            this.pbxConfigHlpLabel.Name = "pbxConfigHlpLabel";
            this.pbxConfigHlpLabel.Size = new System.Drawing.Size(796, 27);
            this.pbxConfigHlpLabel.TabIndex = 5;
            this.pbxConfigHlpLabel.Text = "config.pbxconfig.hlplbl";
            // 
            // hotelIvrComboBox
            // 
            this.hotelIvrComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.hotelIvrComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
            this.hotelIvrComboBox.Location = new System.Drawing.Point(291, 47);
            this.hotelIvrComboBox.Name = "hotelIvrComboBox";
            this.hotelIvrComboBox.Size = new System.Drawing.Size(181, 21);
            this.hotelIvrComboBox.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(20, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(265, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "config.pbxconfig.hotelivr";
            // 
            // failedMediaButton
            // 
            this.failedMediaButton.Location = new System.Drawing.Point(502, 134);
            this.failedMediaButton.Name = "failedMediaButton";
            this.failedMediaButton.Size = new System.Drawing.Size(75, 23);
            this.failedMediaButton.TabIndex = 15;
            this.failedMediaButton.Text = "config.pbxconfig.browsebtn";
            this.failedMediaButton.Click += new System.EventHandler(this.mediaButton_Click);
            // 
            // successMediaButton
            // 
            this.successMediaButton.Location = new System.Drawing.Point(502, 112);
            this.successMediaButton.Name = "successMediaButton";
            this.successMediaButton.Size = new System.Drawing.Size(75, 23);
            this.successMediaButton.TabIndex = 13;
            this.successMediaButton.Text = "config.pbxconfig.browsebtn";
            this.successMediaButton.Click += new System.EventHandler(this.mediaButton_Click);
            // 
            // failedMediaTextBox
            // 
            this.failedMediaTextBox.Location = new System.Drawing.Point(291, 136);
            this.failedMediaTextBox.Name = "failedMediaTextBox";
            this.failedMediaTextBox.ReadOnly = true;
            this.failedMediaTextBox.Size = new System.Drawing.Size(181, 20);
            this.failedMediaTextBox.TabIndex = 14;
            // 
            // successMediaTextBox
            // 
            this.successMediaTextBox.Location = new System.Drawing.Point(291, 114);
            this.successMediaTextBox.Name = "successMediaTextBox";
            this.successMediaTextBox.ReadOnly = true;
            this.successMediaTextBox.Size = new System.Drawing.Size(181, 20);
            this.successMediaTextBox.TabIndex = 12;
            // 
            // nameDialCodeTextBox
            // 
            this.nameDialCodeTextBox.Location = new System.Drawing.Point(291, 92);
            this.nameDialCodeTextBox.Name = "nameDialCodeTextBox";
            this.nameDialCodeTextBox.Size = new System.Drawing.Size(181, 20);
            this.nameDialCodeTextBox.TabIndex = 11;
            // 
            // localPortIvrTextBox
            // 
            this.localPortIvrTextBox.Location = new System.Drawing.Point(291, 70);
            this.localPortIvrTextBox.Name = "localPortIvrTextBox";
            this.localPortIvrTextBox.Size = new System.Drawing.Size(181, 20);
            this.localPortIvrTextBox.TabIndex = 10;
            // 
            // failedMediaLabel
            // 
            this.failedMediaLabel.Location = new System.Drawing.Point(20, 138);
            this.failedMediaLabel.Name = "failedMediaLabel";
            this.failedMediaLabel.Size = new System.Drawing.Size(265, 14);
            this.failedMediaLabel.TabIndex = 4;
            this.failedMediaLabel.Text = "config.pbxconfig.failedmedia";
            // 
            // succeessMediaLabel
            // 
            this.succeessMediaLabel.Location = new System.Drawing.Point(20, 116);
            this.succeessMediaLabel.Name = "succeessMediaLabel";
            this.succeessMediaLabel.Size = new System.Drawing.Size(265, 16);
            this.succeessMediaLabel.TabIndex = 3;
            this.succeessMediaLabel.Text = "config.pbxconfig.successfile";
            // 
            // nameMediaCodeLabel
            // 
            this.nameMediaCodeLabel.Location = new System.Drawing.Point(20, 94);
            this.nameMediaCodeLabel.Name = "nameMediaCodeLabel";
            this.nameMediaCodeLabel.Size = new System.Drawing.Size(265, 17);
            this.nameMediaCodeLabel.TabIndex = 2;
            this.nameMediaCodeLabel.Text = "config.pbxconfig.namedialcode";
            // 
            // localPortIvrLabel
            // 
            this.localPortIvrLabel.Location = new System.Drawing.Point(20, 72);
            this.localPortIvrLabel.Name = "localPortIvrLabel";
            this.localPortIvrLabel.Size = new System.Drawing.Size(265, 19);
            this.localPortIvrLabel.TabIndex = 1;
            this.localPortIvrLabel.Text = "config.pbxconfig.localportivr";
            // 
            // pbxConfigCheckBox
            // 
            this.pbxConfigCheckBox.Checked = false;
            this.pbxConfigCheckBox.CheckState = Gizmox.WebGUI.Forms.CheckState.Unchecked;
            this.pbxConfigCheckBox.Cursor = Gizmox.WebGUI.Forms.Cursors.Arrow;
            this.pbxConfigCheckBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Standard;
            this.pbxConfigCheckBox.Location = new System.Drawing.Point(11, 262);
            this.pbxConfigCheckBox.Name = "pbxConfigCheckBox";
            this.pbxConfigCheckBox.Size = new System.Drawing.Size(195, 18);
            this.pbxConfigCheckBox.TabIndex = 7;
            this.pbxConfigCheckBox.Text = "config.pbxconfig.chkbox";
            this.pbxConfigCheckBox.ThreeState = false;
            this.pbxConfigCheckBox.CheckedChanged += new System.EventHandler(this.pbxConfigCheckBox_CheckedChanged);
            // 
            // minibarCheckBox
            // 
            this.minibarCheckBox.Checked = false;
            this.minibarCheckBox.CheckState = Gizmox.WebGUI.Forms.CheckState.Unchecked;
            this.minibarCheckBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Standard;
            this.minibarCheckBox.Location = new System.Drawing.Point(11, 460);
            this.minibarCheckBox.Name = "minibarCheckBox";
            this.minibarCheckBox.Size = new System.Drawing.Size(195, 17);
            this.minibarCheckBox.TabIndex = 16;
            this.minibarCheckBox.Text = "config.mbconfig.chkbox";
            this.minibarCheckBox.ThreeState = false;
            this.minibarCheckBox.CheckedChanged += new System.EventHandler(this.minibarCheckBox_CheckedChanged);
            // 
            // mbConfigGroupBox
            // 
            this.mbConfigGroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.mbConfigGroupBox.Controls.Add(this.pictureBox11);
            this.mbConfigGroupBox.Controls.Add(this.pictureBox10);
            this.mbConfigGroupBox.Controls.Add(this.pictureBox9);
            this.mbConfigGroupBox.Controls.Add(this.mbConfigHlpLabel);
            this.mbConfigGroupBox.Controls.Add(this.readDirectionLabel);
            this.mbConfigGroupBox.Controls.Add(this.readDirComboBox);
            this.mbConfigGroupBox.Controls.Add(this.minibarListBox);
            this.mbConfigGroupBox.Controls.Add(this.remButton);
            this.mbConfigGroupBox.Controls.Add(this.addButton);
            this.mbConfigGroupBox.Controls.Add(this.prodCodeTextBox);
            this.mbConfigGroupBox.Controls.Add(this.prodNameTextBox);
            this.mbConfigGroupBox.Controls.Add(this.prodCodeLabel);
            this.mbConfigGroupBox.Controls.Add(this.prodNameLabel);
            this.mbConfigGroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
            this.mbConfigGroupBox.Location = new System.Drawing.Point(5, 483);
            this.mbConfigGroupBox.Name = "mbConfigGroupBox";
            this.mbConfigGroupBox.Size = new System.Drawing.Size(822, 164);
            this.mbConfigGroupBox.TabIndex = 17;
            this.mbConfigGroupBox.Text = "config.mbconfig.grpboxtitle";
            // 
            // pictureBox11
            // 
            iconResourceHandle9.File = "help3.png";
            this.pictureBox11.Image = iconResourceHandle9;
            this.pictureBox11.Location = new System.Drawing.Point(478, 46);
            this.pictureBox11.Name = "pictureBox11";
            this.pictureBox11.Size = new System.Drawing.Size(22, 17);
            this.pictureBox11.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox11.TabIndex = 4;
            this.pictureBox11.Text = "config.mbconfig.prodIButton";
            // 
            // pictureBox10
            // 
            iconResourceHandle10.File = "help3.png";
            this.pictureBox10.Image = iconResourceHandle10;
            this.pictureBox10.Location = new System.Drawing.Point(478, 69);
            this.pictureBox10.Name = "pictureBox10";
            this.pictureBox10.Size = new System.Drawing.Size(22, 17);
            this.pictureBox10.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox10.TabIndex = 4;
            this.pictureBox10.Text = "config.mbconfig.codeIButton";
            // 
            // pictureBox9
            // 
            iconResourceHandle11.File = "help3.png";
            this.pictureBox9.Image = iconResourceHandle11;
            this.pictureBox9.Location = new System.Drawing.Point(478, 92);
            this.pictureBox9.Name = "pictureBox9";
            this.pictureBox9.Size = new System.Drawing.Size(22, 17);
            this.pictureBox9.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox9.TabIndex = 4;
            this.pictureBox9.Text = "config.mbconfig.readdirIButton";
            // 
            // mbConfigHlpLabel
            // 
            this.mbConfigHlpLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.mbConfigHlpLabel.Location = new System.Drawing.Point(6, 16);
            this.mbConfigHlpLabel.Name = "mbConfigHlpLabel";
            this.mbConfigHlpLabel.Size = new System.Drawing.Size(796, 27);
            this.mbConfigHlpLabel.TabIndex = 5;
            this.mbConfigHlpLabel.Text = "config.mbconfig.hlplbl";
            // 
            // readDirectionLabel
            // 
            this.readDirectionLabel.Location = new System.Drawing.Point(20, 94);
            this.readDirectionLabel.Name = "readDirectionLabel";
            this.readDirectionLabel.Size = new System.Drawing.Size(239, 16);
            this.readDirectionLabel.TabIndex = 8;
            this.readDirectionLabel.Text = "config.mbconfig.readdirlbl";
            // 
            // readDirComboBox
            // 
            this.readDirComboBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.readDirComboBox.DropDownStyle = Gizmox.WebGUI.Forms.ComboBoxStyle.DropDownList;
            this.readDirComboBox.Location = new System.Drawing.Point(291, 90);
            this.readDirComboBox.Name = "readDirComboBox";
            this.readDirComboBox.Size = new System.Drawing.Size(181, 21);
            this.readDirComboBox.TabIndex = 20;
            // 
            // minibarListBox
            // 
            this.minibarListBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.FixedSingle;
            this.minibarListBox.Location = new System.Drawing.Point(587, 46);
            this.minibarListBox.Name = "minibarListBox";
            this.minibarListBox.SelectionMode = Gizmox.WebGUI.Forms.SelectionMode.MultiSimple;
            this.minibarListBox.Size = new System.Drawing.Size(228, 108);
            this.minibarListBox.TabIndex = 23;
            // 
            // remButton
            // 
            this.remButton.Location = new System.Drawing.Point(502, 79);
            this.remButton.Name = "remButton";
            this.remButton.Size = new System.Drawing.Size(75, 23);
            this.remButton.TabIndex = 22;
            this.remButton.Text = "config.mbconfig.rembtn";
            this.remButton.Click += new System.EventHandler(this.remButton_Click);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(502, 55);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 21;
            this.addButton.Text = "config.mbconfig.addbtn";
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // prodCodeTextBox
            // 
            this.prodCodeTextBox.Location = new System.Drawing.Point(291, 68);
            this.prodCodeTextBox.Name = "prodCodeTextBox";
            this.prodCodeTextBox.Size = new System.Drawing.Size(181, 20);
            this.prodCodeTextBox.TabIndex = 19;
            // 
            // prodNameTextBox
            // 
            this.prodNameTextBox.Location = new System.Drawing.Point(291, 46);
            this.prodNameTextBox.Name = "prodNameTextBox";
            this.prodNameTextBox.Size = new System.Drawing.Size(181, 20);
            this.prodNameTextBox.TabIndex = 18;
            // 
            // prodCodeLabel
            // 
            this.prodCodeLabel.Location = new System.Drawing.Point(20, 72);
            this.prodCodeLabel.Name = "prodCodeLabel";
            this.prodCodeLabel.Size = new System.Drawing.Size(240, 17);
            this.prodCodeLabel.TabIndex = 1;
            this.prodCodeLabel.Text = "config.mbconfig.prodcodelbl";
            // 
            // prodNameLabel
            // 
            this.prodNameLabel.Location = new System.Drawing.Point(20, 50);
            this.prodNameLabel.Name = "prodNameLabel";
            this.prodNameLabel.Size = new System.Drawing.Size(240, 16);
            this.prodNameLabel.TabIndex = 0;
            this.prodNameLabel.Text = "config.mbconfig.prodnamelbl";
            // 
            // wakeUpDrgroupBox
            // 
            this.wakeUpDrgroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.wakeUpDrgroupBox.Controls.Add(this.pictureBox12);
            this.wakeUpDrgroupBox.Controls.Add(this.wakeUpDrHelpLabel);
            this.wakeUpDrgroupBox.Controls.Add(this.wakeDrLabel);
            this.wakeUpDrgroupBox.Controls.Add(this.wakeDrComboBox);
            this.wakeUpDrgroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
            this.wakeUpDrgroupBox.Location = new System.Drawing.Point(5, 27);
            this.wakeUpDrgroupBox.Name = "wakeUpDrgroupBox";
            this.wakeUpDrgroupBox.Size = new System.Drawing.Size(822, 76);
            this.wakeUpDrgroupBox.TabIndex = 25;
            this.wakeUpDrgroupBox.Text = "config.confgrp.wakeupdrgrp";
            // 
            // pictureBox12
            // 
            iconResourceHandle12.File = "help3.png";
            this.pictureBox12.Image = iconResourceHandle12;
            this.pictureBox12.Location = new System.Drawing.Point(478, 46);
            this.pictureBox12.Name = "pictureBox12";
            this.pictureBox12.Size = new System.Drawing.Size(22, 17);
            this.pictureBox12.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox12.TabIndex = 4;
            this.pictureBox12.Text = "config.wakeupdr.wakeUpIButton";
            // 
            // wakeUpDrHelpLabel
            // 
            this.wakeUpDrHelpLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.wakeUpDrHelpLabel.Location = new System.Drawing.Point(6, 16);
            this.wakeUpDrHelpLabel.Name = "wakeUpDrHelpLabel";
            this.wakeUpDrHelpLabel.Size = new System.Drawing.Size(796, 27);
            this.wakeUpDrHelpLabel.TabIndex = 5;
            this.wakeUpDrHelpLabel.Text = "config.confgrp.wakeupdrhlp";
            // 
            // Configuration
            // 
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.wakeUpDrgroupBox);
            this.Controls.Add(this.mbConfigGroupBox);
            this.Controls.Add(this.minibarCheckBox);
            this.Controls.Add(this.pbxConfigCheckBox);
            this.Controls.Add(this.pbxConfigGroupBox);
            this.Controls.Add(this.buttonsPanel);
            this.Controls.Add(this.configGroupBox);
            this.Location = new System.Drawing.Point(15, -34);
            this.Size = new System.Drawing.Size(850, 712);
            this.Text = "Configuration";
            this.ResumeLayout(false);

		}
		#endregion
		
		#endregion
    }
}
