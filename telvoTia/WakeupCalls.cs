/*
 * Fills a list from a wake-up call XML document, lets the user change or delete entries, and
 * reports the result through the okBtnClick event when OK is pressed. OnLoad turns each child of
 * the root element that has attributes into a row. setWakeUpCall_okBtnClick puts a new time into
 * the selected row's text and Tag. delSelItemButton_Click records the selected row in _delItems
 * and removes it from the list. okButton_Click gathers every tagged row, passes it with _delItems
 * to the subscriber, and then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Common.Interfaces;
using Gizmox.WebGUI.Forms;
using System.Xml;
using LoggerNet;

namespace telvoTia
{
    /// <summary>
    /// Dialog listing wake-up calls from the XML document; edits and deletions are only reported
    /// through okBtnClick, never written back here.
    /// </summary>
    public class WakeupCalls : BaseForm
    {
        /// <summary>
        /// Both dictionaries are keyed by the text of subitem 1; the first holds the new time of
        /// each changed row and the second the time shown on each deleted row.
        /// </summary>
        public delegate void OkBtClicked(Dictionary<string, DateTime> modifiedItems, Dictionary<string, DateTime> delItems);

        /// <summary>
        /// Raised only from okButton_Click, at most once per click; with no subscriber, OK just
        /// closes the dialog.
        /// </summary>
        public event OkBtClicked okBtnClick;
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Filled by delSelItemButton_Click, so two rows with the same key text cannot both be
        /// deleted: the second Add throws, and the error is logged.
        /// </summary>
        private Dictionary<string, DateTime> _delItems;
        private System.ComponentModel.IContainer components;
        private Button cancelButton;
        private Button okButton;
        private ListView wakeupCallsListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader extNumber;
        private ColumnHeader dateTimeColumnHeader;
        private Panel panel1;
        private Button delSelItemButton;

        public WakeupCalls(XmlDocument xmlDoc)
        {
            InitializeComponent();
            _xmlDoc = xmlDoc;
            // Created empty for each dialog, so deletions never carry over from an earlier
            // instance.
            _delItems = new Dictionary<string, DateTime>();
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Expects a root "WakeUpCalls" element; if it is missing, rootNode is null and the
                // error is only logged, leaving the list empty.
                XmlNode rootNode = _xmlDoc.SelectSingleNode("WakeUpCalls");

                foreach (XmlNode subNode in rootNode.ChildNodes)
                {
                    // Only the first attribute is used, so a child with attribute value "101" and
                    // some inner text becomes the row "", "101", text.
                    if (subNode.Attributes.Count > 0)
                    {
                        // The first column is hidden and blank, so subitem 1 holds the first
                        // attribute value and subitem 2 the date text.
                        ListViewItem newItem = wakeupCallsListView.Items.Add("");
                        newItem.SubItems.Add(subNode.Attributes[0].Value);

                        // Kept as raw text; deleting the row parses it with the exact "yyyy-MM-dd
                        // HH:mm" format, so text in any other form makes that delete fail and be
                        // logged.
                        newItem.SubItems.Add(subNode.InnerText);
                    }
                }

                // With no rows there is nothing to delete, so the delete button is turned off.
                if (wakeupCallsListView.Items.Count > 0)
                    wakeupCallsListView.SelectedIndex = 0;
                else
                    delSelItemButton.Enabled = false;

            }
            catch (Exception objException)
            {
                Log.Error("Error when loading the wake up calls:");
                Log.Exception(objException);
            }
            // Runs after the list is filled, and also after a logged load error.
            base.OnLoad(e);
        }

        private void wakeupCallsListView_DoubleClick(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Ignores the call when no row is selected; the row's key in subitem 1 is left unchanged.
        /// </summary>
        private void setWakeUpCall_okBtnClick(DateTime time)
        {
            try
            {
                if (wakeupCallsListView.SelectedItem != null)
                {
                    // Same invariant format that delete parses back, so both must stay in step.
                    wakeupCallsListView.SelectedItem.SubItems[2].Text = time.ToString("yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo);
                    // A non-null Tag marks the row as changed and is what the OK handler reports.
                    wakeupCallsListView.SelectedItem.Tag = time;
                }
            }
            catch (Exception objException)
            {
                Log.Error("Error when setting the date time in the list view:");
                Log.Exception(objException);
            }
        }

        #region ButtonAction

        private void okButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (okBtnClick != null)
                {
                    // Built fresh on each click, so pressing OK again after an error does not
                    // reuse rows from the failed attempt.
                    Dictionary<string, DateTime> items = new Dictionary<string, DateTime>();
                    foreach (ListViewItem item in wakeupCallsListView.Items)
                    {
                        // Only changed rows are sent; a key seen twice makes Add throw and the
                        // dialog stays open.
                        if (item.Tag != null)
                            items.Add(item.SubItems[1].Text, (DateTime)item.Tag);
                    }

                    // The callback is skipped when nothing was changed or deleted.
                    if (items.Count != 0 || _delItems.Count != 0)
                        okBtnClick(items, _delItems);
                }
                this.Close();// should be called only after the callback function, otherwise this won't be rendered
            }
            catch (Exception objException)
            {
                Log.Error("Error when setting the date time in the list view:");
                Log.Exception(objException);
            }
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Closes without raising okBtnClick, so the recorded deletions and tagged changes are
            // dropped together with the dialog.
            this.Close();
        }


        private void delSelItemButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (wakeupCallsListView.SelectedItem != null)
                {
                    //Prepare for delete
                    _delItems.Add(wakeupCallsListView.SelectedItem.SubItems[1].Text, DateTime.ParseExact(wakeupCallsListView.SelectedItem.SubItems[2].Text, "yyyy-MM-dd HH:mm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces));
                    // The date is parsed and added to _delItems before the row is removed, so a
                    // parse error or a duplicate key leaves the row in the list.
                    int index = wakeupCallsListView.SelectedIndex;
                    // Example with three rows when index 2 is deleted: two rows remain, 2 is not
                    // greater than 2, so the selection moves to index 1.
                    wakeupCallsListView.Items.RemoveAt(index);
                    // Keeps the selection at the same position, or on the new last row, so
                    // repeated deletes work.
                    if (wakeupCallsListView.Items.Count > index)
                        wakeupCallsListView.SelectedIndex = index;
                    else if (wakeupCallsListView.Items.Count > 0)
                        wakeupCallsListView.SelectedIndex = wakeupCallsListView.Items.Count - 1;
                    else
                        delSelItemButton.Enabled = false;
                }
            }
            catch (Exception objException)
            {
                Log.Error("Error when setting the date time in the list view:");
                Log.Exception(objException);
            }
        }
        #endregion
        
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released; the XML document is left untouched, since
            // it belongs to the caller.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new Gizmox.WebGUI.Forms.Button();
            this.okButton = new Gizmox.WebGUI.Forms.Button();
            this.wakeupCallsListView = new Gizmox.WebGUI.Forms.ListView();
            this.columnHeader1 = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.extNumber = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.dateTimeColumnHeader = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.panel1 = new Gizmox.WebGUI.Forms.Panel();
            this.delSelItemButton = new Gizmox.WebGUI.Forms.Button();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(282, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "cancelbtn";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(201, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "okbtn";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // wakeupCallsListView
            // 
            this.wakeupCallsListView.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;

            this.wakeupCallsListView.Columns.AddRange(new Gizmox.WebGUI.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.extNumber,
            this.dateTimeColumnHeader});
            this.wakeupCallsListView.DataMember = null;
            this.wakeupCallsListView.Dock = Gizmox.WebGUI.Forms.DockStyle.Fill;
            this.wakeupCallsListView.HeaderStyle = Gizmox.WebGUI.Forms.ColumnHeaderStyle.Nonclickable;
            this.wakeupCallsListView.ItemsPerPage = 420;
            this.wakeupCallsListView.Location = new System.Drawing.Point(0, 0);
            this.wakeupCallsListView.Name = "wakeupCallsListView";
            this.wakeupCallsListView.Size = new System.Drawing.Size(369, 300);
            this.wakeupCallsListView.TabIndex = 0;
            this.wakeupCallsListView.DoubleClick += new System.EventHandler(this.wakeupCallsListView_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.columnHeader1.Text = "";
            this.columnHeader1.Visible = false;
            this.columnHeader1.Width = 2;
            // 
            // extNumber
            // 
            this.extNumber.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.extNumber.Text = "wakeupcalls.col1";
            this.extNumber.TextAlign = Gizmox.WebGUI.Forms.HorizontalAlignment.Left;
            this.extNumber.Width = 100;
            // 
            // dateTimeColumnHeader
            // 
            this.dateTimeColumnHeader.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.dateTimeColumnHeader.Text = "wakeupcalls.col2";
            this.dateTimeColumnHeader.Width = 260;
            // 
            // panel1
            // 
            this.panel1.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;

            this.panel1.Controls.Add(this.delSelItemButton);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Dock = Gizmox.WebGUI.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 268);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(369, 32);
            this.panel1.TabIndex = 1;
            // 
            // delSelItemButton
            // 
            this.delSelItemButton.Location = new System.Drawing.Point(59, 3);
            this.delSelItemButton.Name = "delSelItemButton";
            this.delSelItemButton.Size = new System.Drawing.Size(136, 23);
            this.delSelItemButton.TabIndex = 3;
            this.delSelItemButton.Text = "wakeupcalls.delWakeupcall";
            this.delSelItemButton.Click += new System.EventHandler(this.delSelItemButton_Click);
            // 
            // WakeupCalls
            // 
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.wakeupCallsListView);
            this.FormBorderStyle = Gizmox.WebGUI.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Size = new System.Drawing.Size(369, 300);
            this.StartPosition = Gizmox.WebGUI.Forms.FormStartPosition.CenterParent;
            this.Text = "wakeupcalls.title";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
