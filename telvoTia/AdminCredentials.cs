/*
 * Edits the administrator user name and password kept as the HOTELUSERNAME and HOTELPASSWORD
 * parameters of the phone system configuration. OnLoad copies both parameters into the ID and
 * password boxes. SaveSettings checks the three boxes and writes the parameters back, creating any
 * that are missing. OK saves and returns to the all-rooms view only if the save succeeds, Apply
 * saves and stays, and Cancel returns without saving.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using TCX.Configuration;
using telvoTia.Base_Controls;

namespace telvoTia
{
    /// <summary>
    /// Summary description for AdminCredentials.
    /// </summary>
    public class AdminCredentials : BaseControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private GroupBox adminCredGroupBox;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private PictureBox pictureBox1;
        private Label userLabel;
        private Label confirmLabel;
        private TextBox adminPassTextBox;
        private Label detailsLabel;
        private Label passwLabel;
        private TextBox confPassTextBox;
        private TextBox adminIDTextBox;
        private Button okButton;
        private Button applyButton;
        private Button cancelButton;
        private Panel panel1;
        private ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle icResHandle1 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle icResHandle3 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            Gizmox.WebGUI.Common.Resources.IconResourceHandle icResHandle4 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            this.adminCredGroupBox = new Gizmox.WebGUI.Forms.GroupBox();
            this.pictureBox4 = new Gizmox.WebGUI.Forms.PictureBox();
            this.detailsLabel = new Gizmox.WebGUI.Forms.Label();
            this.pictureBox3 = new Gizmox.WebGUI.Forms.PictureBox();
            this.pictureBox1 = new Gizmox.WebGUI.Forms.PictureBox();
            this.userLabel = new Gizmox.WebGUI.Forms.Label();
            this.confirmLabel = new Gizmox.WebGUI.Forms.Label();
            this.adminPassTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.passwLabel = new Gizmox.WebGUI.Forms.Label();
            this.confPassTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.adminIDTextBox = new Gizmox.WebGUI.Forms.TextBox();
            this.okButton = new Gizmox.WebGUI.Forms.Button();
            this.applyButton = new Gizmox.WebGUI.Forms.Button();
            this.cancelButton = new Gizmox.WebGUI.Forms.Button();
            this.panel1 = new Gizmox.WebGUI.Forms.Panel();
            this.toolTip1 = new Gizmox.WebGUI.Forms.ToolTip(this.components);
            this.SuspendLayout();			
            // 
            // adminCredGroupBox
            // 
            this.adminCredGroupBox.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.adminCredGroupBox.Controls.Add(this.pictureBox4);
            this.adminCredGroupBox.Controls.Add(this.detailsLabel);
            this.adminCredGroupBox.Controls.Add(this.pictureBox3);
            this.adminCredGroupBox.Controls.Add(this.pictureBox1);
            this.adminCredGroupBox.Controls.Add(this.userLabel);
            this.adminCredGroupBox.Controls.Add(this.confirmLabel);
            this.adminCredGroupBox.Controls.Add(this.adminPassTextBox);
            this.adminCredGroupBox.Controls.Add(this.passwLabel);
            this.adminCredGroupBox.Controls.Add(this.confPassTextBox);
            this.adminCredGroupBox.Controls.Add(this.adminIDTextBox);
            this.adminCredGroupBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Flat;
            this.adminCredGroupBox.Location = new System.Drawing.Point(5, 27);
            this.adminCredGroupBox.Name = "adminCredGroupBox";
            this.adminCredGroupBox.Size = new System.Drawing.Size(566, 119);
            this.adminCredGroupBox.TabIndex = 5;
            this.adminCredGroupBox.Text = "admcred.admincredgrp.title";
            // 
            // pictureBox4
            // 
            icResHandle1.File = "help3.png";
            this.pictureBox4.Image = icResHandle1;
            this.pictureBox4.Location = new System.Drawing.Point(433, 89);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(22, 17);
            this.pictureBox4.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox4.TabIndex = 4;
            this.pictureBox4.Text = "genSettings.admin.ConfirmP";
            // 
            // detailsLabel
            // 
            this.detailsLabel.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)(((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Left) 
            | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.detailsLabel.Location = new System.Drawing.Point(6, 19);
            this.detailsLabel.Name = "detailsLabel";
            this.detailsLabel.Size = new System.Drawing.Size(543, 16);
            this.detailsLabel.TabIndex = 5;
            this.detailsLabel.Text = "admcred.admincredgrp.details";
            // 
            // pictureBox3
            // 
            icResHandle3.File = "help3.png";
            this.pictureBox3.Image = icResHandle3;
            this.pictureBox3.Location = new System.Drawing.Point(433, 64);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(22, 17);
            this.pictureBox3.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox3.TabIndex = 4;
            this.pictureBox3.Text = "genSettings.admin.Password";
            // 
            // pictureBox1
            // 
            icResHandle4.File = "help3.png";
            this.pictureBox1.Image = icResHandle4;
            this.pictureBox1.Location = new System.Drawing.Point(433, 40);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(22, 17);
            this.pictureBox1.SizeMode = Gizmox.WebGUI.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.Text = "genSettings.admin.ID";
            // 
            // userLabel
            // 
            this.userLabel.Location = new System.Drawing.Point(6, 42);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(253, 16);
            this.userLabel.TabIndex = 1;
            this.userLabel.Text = "admcred.admincredgrp.user";
            // 
            // confirmLabel
            // 
            this.confirmLabel.Location = new System.Drawing.Point(6, 88);
            this.confirmLabel.Name = "confirmLabel";
            this.confirmLabel.Size = new System.Drawing.Size(253, 17);
            this.confirmLabel.TabIndex = 1;
            this.confirmLabel.Text = "admcred.admincredgrp.confirm";
            // 
            // adminPassTextBox
            // 
            this.adminPassTextBox.Location = new System.Drawing.Point(265, 63);
            this.adminPassTextBox.Name = "adminPassTextBox";
            this.adminPassTextBox.PasswordChar = '*';
            this.adminPassTextBox.Size = new System.Drawing.Size(162, 20);
            this.adminPassTextBox.TabIndex = 2;
            // 
            // passwLabel
            // 
            this.passwLabel.Location = new System.Drawing.Point(6, 65);
            this.passwLabel.Name = "passwLabel";
            this.passwLabel.Size = new System.Drawing.Size(253, 15);
            this.passwLabel.TabIndex = 1;
            this.passwLabel.Text = "admcred.admincredgrp.passw";
            // 
            // confPassTextBox
            // 
            this.confPassTextBox.Location = new System.Drawing.Point(265, 86);
            this.confPassTextBox.Name = "confPassTextBox";
            this.confPassTextBox.PasswordChar = '*';
            this.confPassTextBox.Size = new System.Drawing.Size(162, 20);
            this.confPassTextBox.TabIndex = 3;
            // 
            // adminIDTextBox
            // 
            this.adminIDTextBox.Location = new System.Drawing.Point(265, 40);
            this.adminIDTextBox.Name = "adminIDTextBox";
            this.adminIDTextBox.Size = new System.Drawing.Size(162, 20);
            this.adminIDTextBox.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(3, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "okbtn";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // applyButton
            // 
            this.applyButton.Location = new System.Drawing.Point(165, 3);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 4;
            this.applyButton.Text = "applybtn";
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(84, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "cancelbtn";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((Gizmox.WebGUI.Forms.AnchorStyles)((Gizmox.WebGUI.Forms.AnchorStyles.Top | Gizmox.WebGUI.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.applyButton);
            this.panel1.Location = new System.Drawing.Point(328, 152);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(243, 30);
            this.panel1.TabIndex = 6;
            // 
            // AdminCredentials
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.adminCredGroupBox);
            this.Size = new System.Drawing.Size(598, 194);
            this.ResumeLayout(false);
        }
        #endregion
        public AdminCredentials()
        {
            //
            // Required for Designer support
            //
            InitializeComponent();

            // Runs after InitializeComponent, because toolTip1 is still null before it.
            Tag = toolTip1;
        }

        /// <summary>
        /// The confirmation box is not filled here, so no save succeeds until the password is typed
        /// again. A parameter that does not exist leaves its box blank.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                PhoneSystem tcxs = PhoneSystem.Root;
                // get the parameter from database
                Parameter para = tcxs.GetParameterByName("HOTELUSERNAME");
                if (para != null)
                {
                    adminIDTextBox.Text = para.Value;
                    adminIDTextBox.Tag = para.Value;
                }
                para = tcxs.GetParameterByName("HOTELPASSWORD");
                if (para != null)
                {
                    adminPassTextBox.Text = para.Value;
                    adminPassTextBox.Tag = para.Value;
                }
            }
            catch (Exception ex)
            {
                // A failure while reading is shown to the user instead of thrown, and base.OnLoad
                // below still runs.
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + this.GetType().Name +" Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// A validation or save error keeps the user on this page with the message already shown.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
                GoHome();
        }

        /// <summary>
        /// Leaves without calling SaveSettings, so nothing typed is written.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            GoHome();
        }

        /// <summary>
        /// The result is ignored because SaveSettings shows its own messages.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Returns true only after both parameters are saved. The checks run in order: ID, then
        /// password, then confirmation. The first empty or mismatched box is marked and reported,
        /// and nothing is written; boxes that passed earlier have their marks cleared. Example: ID
        /// "admin", password "abc" and confirmation "abd" fail at the confirmation check.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                // set fields in database
                if (adminIDTextBox.Text == string.Empty)
                {
                    Utilities.SetError(adminIDTextBox, userLabel);
                    MessageBox.Show(Language.GetTranslation("admcred.invaliduser"),Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                    Utilities.ClearError(adminIDTextBox, userLabel);

                if (adminPassTextBox.Text == string.Empty)
                {
                    Utilities.SetError(adminPassTextBox, passwLabel);
                    MessageBox.Show(Language.GetTranslation("admcred.invalidpassw"),Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                    Utilities.ClearError(adminPassTextBox, passwLabel);

                // The confirmation must match exactly, including case and spaces.
                if (confPassTextBox.Text == string.Empty || confPassTextBox.Text != adminPassTextBox.Text)	
                {
                    Utilities.SetError(confPassTextBox, confirmLabel);
                    MessageBox.Show(Language.GetTranslation("admcred.invalidconfpass"),Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                    Utilities.ClearError(confPassTextBox, confirmLabel);
                
                PhoneSystem tcxs = PhoneSystem.Root;
                // get the parameter from database
                Parameter para = tcxs.GetParameterByName("HOTELUSERNAME");
                // The name is stored trimmed, so "  admin " becomes "admin". Save below runs on
                // every path, even when the value already matched.
                if(para != null && para.Value != adminIDTextBox.Text.Trim())
                    para.Value = adminIDTextBox.Text.Trim();
                else if(para == null)
                {
                    para = tcxs.CreateParameter();
                    para.Name = "HOTELUSERNAME";
                    para.Type = ParameterType.TypeString;
                    para.Description = string.Empty;
                    para.Value = adminIDTextBox.Text.Trim();
                }
                para.Save();

                // The user name is already saved here, so a failure on the password leaves the new
                // name stored while the method returns false.
                para = tcxs.GetParameterByName("HOTELPASSWORD");
                // The password is stored as typed and confirmed; the login compares it untrimmed.
                if(para != null && para.Value != adminPassTextBox.Text)
                    para.Value = adminPassTextBox.Text;
                else if(para == null)
                {
                    para = tcxs.CreateParameter();
                    para.Name = "HOTELPASSWORD";
                    para.Type = ParameterType.TypeString;
                    para.Description = string.Empty;
                    para.Value = adminPassTextBox.Text;
                }
                para.Save();
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result, so OK does not navigate away.
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + this.GetType().Name +" Error:" + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private void GoHome()
        {
            // Expects the main form three levels up. If that ancestor is not a PhoneSysMainForm,
            // nothing happens and the page stays.
            PhoneSysMainForm home = Parent.Parent.Parent as PhoneSysMainForm;
            if (home != null)
            {
                RoomsCtrl ctler = new RoomsCtrl(NodeType.AllRooms,home);
                // Puts an all-rooms control in this control's parent panel.
                Utilities.ControlToPanel(Parent as Panel, ctler);
            }
        }
    }
}
