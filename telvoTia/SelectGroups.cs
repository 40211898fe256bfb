/*
 * Dialog for ticking extension groups that returns the choice to a Configuration as one
 * comma-separated string of displayed names. OnLoad lists every extension group, showing the
 * management group as "MANAGEMENT". It pre-checks groups from Utilities.ExistGroups or from the
 * string passed in. OK joins the checked names and calls config.GroupsSelected; Cancel closes
 * without calling it.
 */
using System;
using System.ComponentModel;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using LoggerNet;

namespace telvoTia
{
    public class SelectGroups : BaseForm
    {
        private System.ComponentModel.IContainer components;
        private Configuration config;
        private CheckBox selAllCheckBox;
        private Button okButton;
        private Button cancelButton;
        private CheckedListBox chkGrpListBox;
        /// <summary>
        /// Particular selected groups by the user
        /// </summary>
        private string _currSelGroups;

        /// <summary>
        /// When currSelGroups is null, OnLoad takes its checks from Utilities.ExistGroups.
        /// Otherwise it should have the form that OK produces, such as "Sales,MANAGEMENT".
        /// </summary>
        public SelectGroups(Configuration _config,string currSelGroups)
        {
            config = _config;
            _currSelGroups = currSelGroups;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                TCX.Configuration.PhoneSystem tcxs = TCX.Configuration.PhoneSystem.Root;

                //GROUP
                TCX.Configuration.Group[] xgroups = tcxs.GetExtensionGroups();

                if (xgroups.Length > 0)
                {
                    string str;
                    foreach (TCX.Configuration.Group grp in xgroups)
                    {
                        str = grp.Name == "__MANAGEMENT__" ? "MANAGEMENT" : grp.Name;
                        // ExistGroups is searched by raw group name. The passed string is matched
                        // by displayed name, exactly and without trimming: "Sales,MANAGEMENT"
                        // checks both groups, but " Sales" matches nothing.
                        if(_currSelGroups == null)
                        {
                            // Selecionar os grupos ou por definição do servidor WEB ou quando está a configurar os grupos novamente
                            this.chkGrpListBox.Items.Add(str, Utilities.ExistGroups.Contains(grp.Name));
                        }
                        else
                            this.chkGrpListBox.Items.Add(str, Array.IndexOf(_currSelGroups.Split(','), str) >= 0);
                    }
                }
           }
           catch (Exception ex)
            {
                // Failures are only logged, and the dialog still opens with whatever items were
                // added.
                Log.Exception(ex);
                Log.Error(" Error when loading the groups.");
            }
           base.OnLoad (e);
        }

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            selAllCheckBox = new Gizmox.WebGUI.Forms.CheckBox();
            okButton = new Gizmox.WebGUI.Forms.Button();
            cancelButton = new Gizmox.WebGUI.Forms.Button();
            chkGrpListBox = new Gizmox.WebGUI.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // selAllCheckBox
            // 
            this.selAllCheckBox.Checked = false;
            this.selAllCheckBox.CheckState = Gizmox.WebGUI.Forms.CheckState.Unchecked;
            this.selAllCheckBox.FlatStyle = Gizmox.WebGUI.Forms.FlatStyle.Standard;
            this.selAllCheckBox.Location = new System.Drawing.Point(16, 3);
            this.selAllCheckBox.Name = "selAllCheckBox";
            this.selAllCheckBox.Size = new System.Drawing.Size(403, 18);
            this.selAllCheckBox.TabIndex = 0;
            this.selAllCheckBox.Text = "config.selectgrp.selall";
            this.selAllCheckBox.ThreeState = false;
            this.selAllCheckBox.CheckedChanged += new System.EventHandler(this.selAllCheckBox_CheckedChanged);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(266, 201);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "okbtn";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(347, 201);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "cancelbtn";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // chkGrpListBox
            // 
            this.chkGrpListBox.BorderStyle = Gizmox.WebGUI.Forms.BorderStyle.Fixed3D;
            this.chkGrpListBox.Location = new System.Drawing.Point(12, 24);
            this.chkGrpListBox.Name = "chkGrpListBox";
            this.chkGrpListBox.SelectionMode = SelectionMode.MultiExtended;
            this.chkGrpListBox.Size = new System.Drawing.Size(410, 173);
            this.chkGrpListBox.TabIndex = 4;
            // 
            // SelectGroups
            // 
            this.CancelButton = cancelButton;
            this.Controls.Add(chkGrpListBox);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.Controls.Add(selAllCheckBox);
            this.FormBorderStyle = Gizmox.WebGUI.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Size = new System.Drawing.Size(434, 231);
            this.Text = "config.selectgrp.title";
            this.ResumeLayout(false);
        }
        #endregion

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Unchecking this box clears every item.
        /// </summary>
        private void selAllCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            for (int x = 0; x < this.chkGrpListBox.Items.Count; x++)
                this.chkGrpListBox.SetItemChecked(x, selAllCheckBox.Checked);
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            System.Text.StringBuilder strSelGroups = new System.Text.StringBuilder();
            // Joins names in checked order with commas between them and no trailing comma.
            foreach (object itemChecked in chkGrpListBox.CheckedItems)
            {
                strSelGroups.Append(itemChecked.ToString());
                if (itemChecked != chkGrpListBox.CheckedItems[chkGrpListBox.CheckedItems.Count - 1])
                    strSelGroups.Append(",");
            }
            // With nothing checked, GroupsSelected receives an empty string, not null.
            string str = string.Empty;
            if (strSelGroups.Length > 0)
                str = strSelGroups.ToString();

            config.GroupsSelected(str);
            this.Close();
        }
    }
}
