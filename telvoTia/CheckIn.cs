/*
 * Shows a dialog for checking in an extension. On load it lists the first tenant's extensions that
 * Utilities.IsExtCheckedIn reports as not checked in, and preselects the extension passed to the
 * constructor. OK checks the first name and optional email, then writes names, email, voicemail,
 * caller ID, a STARTTIME property, profile and status onto the chosen extension and saves it. It
 * then clears that extension's voicemail folder and rebuilds its phone book, and only after that
 * closes and raises OkBtnClick. Exceptions during load or OK are shown in a message box.
 */
using System;
using Gizmox.WebGUI.Forms;
using System.Text.RegularExpressions;
using TCX.Configuration;
using System.IO;
using telvoTia.Base_Controls;

namespace telvoTia {
    public delegate void OkBtnClickDelegate(Extension ext);

    public class CheckIn : BaseForm {
        private System.ComponentModel.IContainer components = null;
        private Button okButton;
        private Button cancelButton;
        private Label fNameLabel;
        private TextBox fNameTextBox;
        private TextBox lNameTextBox;
        private Label lNameLabel;
        private ComboBox extComboBox;
        private Label label3;
        private Label mailLabel;
        private TextBox mailTextBox;
        private Label callerIdLabel;
        private TextBox callerIdTextBox;

        /// <summary>
        /// Raised after a successful check-in, once the form has closed, with the extension that
        /// was saved.
        /// </summary>
        public event OkBtnClickDelegate OkBtnClick;
        /// <summary>
        /// May be null, in which case the first listed extension is preselected.
        /// </summary>
        private Extension _inputExt;
        /// <summary>
        /// Shared by all dialogs and built from Extension.RegexEmail; it is applied only when an
        /// address is entered.
        /// </summary>
        public static Regex EmailRegEx = new Regex(Extension.RegexEmail);

        public CheckIn(Extension extension) {
            _inputExt = extension;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e) {
            try {
                PhoneSystem root = PhoneSystem.Root;
                // Only the first tenant is read; if there are no tenants, this throws and the
                // catch below reports it.
                Tenant tenant = root.GetTenants()[0];
                Extension[] exts = tenant.GetExtensions();
                foreach (Extension ext in exts) {
                    if (!Utilities.IsExtCheckedIn(ext)) {
                        extComboBox.Items.Add(new GenericComboItem(ext.Number, ext));
                        if (_inputExt != null && _inputExt == ext) {
                            // The matching entry was just added, so its index is the last one in
                            // the list.
                            extComboBox.SelectedIndex = extComboBox.Items.Count - 1;
                        }
                    }
                }
                // Falls back to the first entry when the given extension is absent or already
                // checked in; with no free extensions nothing is selected.
                if (extComboBox.SelectedItem == null && extComboBox.Items.Count > 0)
                    extComboBox.SelectedIndex = 0;
                extComboBox.Focus();
            } catch (Exception ex) {
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Sits outside the try, so the base load runs even when filling the list failed.
            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            okButton = new Button();
            cancelButton = new Button();
            fNameLabel = new Label();
            fNameTextBox = new TextBox();
            lNameTextBox = new TextBox();
            lNameLabel = new Label();
            extComboBox = new ComboBox();
            label3 = new Label();
            mailLabel = new Label();
            mailTextBox = new TextBox();
            callerIdLabel = new Label();
            callerIdTextBox = new TextBox();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.KeyFilter = KeyFilter.Enter;
            okButton.Location = new System.Drawing.Point(186, 131);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 6;
            okButton.Text = "okbtn";
            okButton.Click += new EventHandler(okButton_Click);
            okButton.KeyPress += new KeyPressEventHandler(okButton_KeyPress);
            // 
            // cancelButton
            // 
            cancelButton.Location = new System.Drawing.Point(267, 131);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 7;
            cancelButton.Text = "cancelbtn";
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // 
            // fNameLabel
            // 
            fNameLabel.Location = new System.Drawing.Point(16, 38);
            fNameLabel.Name = "fNameLabel";
            fNameLabel.Size = new System.Drawing.Size(127, 15);
            fNameLabel.TabIndex = 1;
            fNameLabel.Text = "checkindlg.fName";
            fNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fNameTextBox
            // 
            fNameTextBox.Location = new System.Drawing.Point(150, 36);
            fNameTextBox.Name = "fNameTextBox";
            fNameTextBox.Size = new System.Drawing.Size(190, 20);
            fNameTextBox.TabIndex = 2;
            // 
            // lNameTextBox
            // 
            lNameTextBox.Location = new System.Drawing.Point(150, 59);
            lNameTextBox.Name = "lNameTextBox";
            lNameTextBox.Size = new System.Drawing.Size(190, 20);
            lNameTextBox.TabIndex = 3;
            // 
            // lNameLabel
            // 
            lNameLabel.Location = new System.Drawing.Point(16, 61);
            lNameLabel.Name = "lNameLabel";
            lNameLabel.Size = new System.Drawing.Size(128, 15);
            lNameLabel.TabIndex = 1;
            lNameLabel.Text = "checkindlg.lName";
            lNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // extComboBox
            // 
            extComboBox.BorderStyle = BorderStyle.FixedSingle;
            extComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            extComboBox.Location = new System.Drawing.Point(150, 12);
            extComboBox.Name = "extComboBox";
            extComboBox.Size = new System.Drawing.Size(190, 21);
            extComboBox.TabIndex = 1;
            extComboBox.Text = "comboBox1";
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(16, 14);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(127, 15);
            label3.TabIndex = 1;
            label3.Text = "checkindlg.exts";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mailLabel
            // 
            mailLabel.Location = new System.Drawing.Point(16, 84);
            mailLabel.Name = "mailLabel";
            mailLabel.Size = new System.Drawing.Size(128, 15);
            mailLabel.TabIndex = 1;
            mailLabel.Text = "checkindlg.lmail";
            mailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mailTextBox
            // 
            mailTextBox.Location = new System.Drawing.Point(150, 82);
            mailTextBox.Name = "mailTextBox";
            mailTextBox.Size = new System.Drawing.Size(190, 20);
            mailTextBox.TabIndex = 4;
            // 
            // callerIdLabel
            // 
            callerIdLabel.Location = new System.Drawing.Point(16, 107);
            callerIdLabel.Name = "callerIdLabel";
            callerIdLabel.Size = new System.Drawing.Size(127, 18);
            callerIdLabel.TabIndex = 6;
            callerIdLabel.Text = "checkindlg.callerid";
            // 
            // callerIdTextBox
            // 
            callerIdTextBox.Location = new System.Drawing.Point(150, 105);
            callerIdTextBox.Name = "callerIdTextBox";
            callerIdTextBox.Size = new System.Drawing.Size(190, 20);
            callerIdTextBox.TabIndex = 5;
            // 
            // CheckIn
            // 
            CancelButton = cancelButton;
            Controls.Add(callerIdTextBox);
            Controls.Add(callerIdLabel);
            Controls.Add(mailTextBox);
            Controls.Add(mailLabel);
            Controls.Add(label3);
            Controls.Add(extComboBox);
            Controls.Add(lNameLabel);
            Controls.Add(lNameTextBox);
            Controls.Add(fNameTextBox);
            Controls.Add(fNameLabel);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Size = new System.Drawing.Size(348, 159);
            StartPosition = FormStartPosition.CenterParent;
            this.Text = "checkindlg.title";
            ResumeLayout(false);
        }

        /// <summary>
        /// A key press on OK takes the same path as a click; the button's KeyFilter limits this to
        /// Enter.
        /// </summary>
        private void okButton_KeyPress(object sender, KeyPressEventArgs e) {
            okButton_Click(null, EventArgs.Empty);
        }

        private void okButton_Click(object sender, EventArgs e) {
            try {
                // Only the email is trimmed; a first name of spaces alone passes the empty check
                // below.
                string mailaddr = mailTextBox.Text.Trim();
                // Clears the marker from an earlier failed attempt before checking again.
                Utilities.ClearError(fNameTextBox, fNameLabel);
                if (fNameTextBox.Text == string.Empty) {
                    MessageBox.Show(Language.GetTranslation("checkindlg.nameerr"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utilities.SetError(fNameTextBox, fNameLabel);
                    return;
                }
                if (mailaddr != string.Empty && !EmailRegEx.IsMatch(mailaddr)) {
                    MessageBox.Show(Language.GetTranslation("checkindlg.invalidmail"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Utilities.SetError(mailTextBox, mailLabel);
                    return;
                }
                // With no entry selected, SelectedItem is null and this throws; the catch below
                // shows the message.
                Extension ext = ((extComboBox.SelectedItem as GenericComboItem).value as Extension);
                ext.FirstName = fNameTextBox.Text;
                ext.LastName = lNameTextBox.Text;
                // A blank address leaves the extension's existing email and voicemail settings
                // unchanged.
                if (mailaddr != string.Empty) {
                    ext.EmailAddress = mailaddr;
                    ext.VMEnabled = true;
                    ext.VMEmailOptions = VMEmailOptionsType.Attachment;
                }
                ext.OutboundCallerID = callerIdTextBox.Text;
                // Reuses an existing STARTTIME property, so repeated check-ins overwrite it rather
                // than add another.
                DNProperty dnProp = ext.GetPropertyByName("STARTTIME");
                if (dnProp == null) {
                    dnProp = ext.CreateProperty();
                    dnProp.Description = "Start time for the check in extension";
                    dnProp.Name = "STARTTIME";
                    dnProp.Type = PropertyType.String;
                }
                // Uses a fixed year-month-dayTtime pattern with Utilities.EnCulture; the property
                // is saved before the extension itself.
                dnProp.Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Utilities.EnCulture);
                dnProp.Save();
                ext.Internal = false;
                ext.VoiceMailBox = new VMBInformation(0, 0);
                // The profile name is read from the AvProfile application setting.
                PhoneSysMainForm.SetCurrProf(ext, System.Configuration.ConfigurationManager.AppSettings["AvProfile"]);
                ext.UserStatus = UserStatusType.Available;
                ext.Save();
                // Builds DataFolder/VoiceMail/number, so extension 101 maps to a folder named 101
                // under the voicemail folder.
                string DNfolderpath = Path.Combine(Path.Combine(Utilities.DataFolder, Utilities.VoiceMail), ext.Number);
                Utilities.DeleteVoiceMails(DNfolderpath);
                Utilities.GeneratePhoneBook(ext);
                // The dialog closes and listeners are told only after every step has succeeded. An
                // exception skips this, so the dialog stays open for another try.
                Close();
                if (OkBtnClick != null)
                    OkBtnClick(ext);
            } catch (Exception ex) {
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes without saving anything or raising OkBtnClick.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            Close();
        }
    }

    /// <summary>
    /// Pairs display text with any object; the combo box shows ToString, so the text appears and
    /// the value rides along.
    /// </summary>
    class GenericComboItem {
        public string displayText;
        public object value;
        public GenericComboItem(string displText, object val) {
            displayText = displText;
            value = val;
        }

        public override string ToString() {
            return displayText;
        }
    }
}
