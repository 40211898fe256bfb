/*
 * Shows the lines of a log file under the application data folder in a list, newest on top, and on
 * each read adds only the lines written since the previous read. OnLoad and the toolbar refresh
 * click both call ReadFile, which stores the byte offset reached in _streamPos so that the next
 * call seeks past what is already listed. If the file has become shorter than that offset, reading
 * starts again at byte zero. Each non-empty line is split on '|' into a time and a message, which
 * fill the two visible columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using telvoTia.Base_Controls;
using System.IO;

namespace telvoTia
{
    public class LogViewer : BaseControl
    {
        private System.ComponentModel.IContainer components;
        private ToolBar refreshBtnToolBar;
        private ListView mbLogsListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader timeMbColumnHeader;
        private ToolBarButton refreshBtnToolBarButton;
        private ColumnHeader messMbColumnHeader;

        /// <summary>
        /// Path of the log, relative to Utilities.AppDataPath.
        /// </summary>
        private string _logPath;
        /// <summary>
        /// Byte offset where the previous read ended; it carries over between ReadFile calls.
        /// </summary>
        private long _streamPos;

	    public LogViewer(string logPath)
        {
            InitializeComponent();
            _logPath = logPath;
            _streamPos = 0;
            // With no sorter, rows stay in the order they are inserted, so inserting at index 0
            // keeps the newest line on top.
            mbLogsListView.ListViewItemSorter = null;
        }

        #region GeneralFunctions

        protected override void OnLoad(EventArgs e)
        {
            this.ReadFile();
            base.OnLoad(e);
        }

        #endregion

        #region Action

        private void refreshBtnToolBar_Click(object objSource, ToolBarItemEventArgs objArgs)
        {
            this.ReadFile();
        }

        private void ReadFile()
        {
            string path = Path.Combine(Utilities.AppDataPath, _logPath);
            if (File.Exists(path))
            {
                StreamReader sr = null;
                try
                {
                    // Opened for reading, with shared read and write so the writer of the log can
                    // keep writing while it is read.
                    sr = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    // Example: after a read ends at offset 1200, a file that is now 300 bytes long
                    // is read again from 0.
                    if (sr.BaseStream.Length < _streamPos)//file has been reset or updated to new day
                        _streamPos = 0;

                    // The seek is made before the reader reads anything, so its buffer starts at
                    // the saved offset.
                    sr.BaseStream.Seek(_streamPos, SeekOrigin.Begin);//go to the readposition in case new data has been written
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line != string.Empty)
                        {
                            string[] msg = line.Split('|');
                            // The row text goes to the hidden first column; the time and the
                            // message follow as subitems.
                            ListViewItem item = mbLogsListView.Items.Insert(0, "");
                            // Example: "12:00|Door opened" gives time "12:00" and message "Door
                            // opened". A line without '|' fills only the time, and any parts after
                            // a second '|' are not shown.
                            item.SubItems.Add(msg[0]);
                            if (msg.Length > 1)
                                item.SubItems.Add(msg[1]);
                        }
                    }
                    // The loop stops only at end of file, so this is the file length at the moment
                    // of reading.
                    _streamPos = sr.BaseStream.Position;//keep track of read
                    sr.Close();
                }
                catch (Exception exc)
                {
                    // On failure the offset is not advanced; the reader is closed below.
                    MessageBox.Show(Language.GetTranslation("An exception occurred ") + this.GetType().Name +
                            " Error:" + exc.Message,
                    Language.GetTranslation("3CX Interface"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                }
                finally
                {
                    // sr is still null when File.Open itself throws.
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }
        }
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            Gizmox.WebGUI.Common.Resources.IconResourceHandle iconResourceHandle1 = new Gizmox.WebGUI.Common.Resources.IconResourceHandle();
            this.refreshBtnToolBar = new Gizmox.WebGUI.Forms.ToolBar();
            this.refreshBtnToolBarButton = new Gizmox.WebGUI.Forms.ToolBarButton();
            this.mbLogsListView = new Gizmox.WebGUI.Forms.ListView();
            this.columnHeader1 = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.timeMbColumnHeader = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.messMbColumnHeader = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // refreshBtnToolBar
            // 
            this.refreshBtnToolBar.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;
            this.refreshBtnToolBar.Appearance = Gizmox.WebGUI.Forms.ToolBarAppearance.Normal;
            this.refreshBtnToolBar.Buttons.AddRange(new Gizmox.WebGUI.Forms.ToolBarButton[] {
            this.refreshBtnToolBarButton});
            this.refreshBtnToolBar.Dock = Gizmox.WebGUI.Forms.DockStyle.Top;
            this.refreshBtnToolBar.DragHandle = true;
            this.refreshBtnToolBar.DropDownArrows = false;
            this.refreshBtnToolBar.ImageList = null;
            this.refreshBtnToolBar.Location = new System.Drawing.Point(0, 0);
            this.refreshBtnToolBar.MenuHandle = true;
            this.refreshBtnToolBar.Name = "refreshBtnToolBar";
            this.refreshBtnToolBar.RightToLeft = false;
            this.refreshBtnToolBar.ShowToolTips = true;
            this.refreshBtnToolBar.TabIndex = 0;
            this.refreshBtnToolBar.Click += new Gizmox.WebGUI.Forms.ToolBarItemHandler(this.refreshBtnToolBar_Click);
            // 
            // refreshBtnToolBarButton
            // 
            this.refreshBtnToolBarButton.CustomStyle = "";
            iconResourceHandle1.File = "refresh_.png";
            this.refreshBtnToolBarButton.Image = iconResourceHandle1;
            this.refreshBtnToolBarButton.ImageKey = null;
            this.refreshBtnToolBarButton.Name = "refreshBtnToolBarButton";
            this.refreshBtnToolBarButton.Pushed = true;
            this.refreshBtnToolBarButton.Size = 24;
            this.refreshBtnToolBarButton.Text = "minibarlog.refreshbtn";
            this.refreshBtnToolBarButton.ToolTipText = "";
            // 
            // mbLogsListView
            // 
            this.mbLogsListView.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;

            this.mbLogsListView.Columns.AddRange(new Gizmox.WebGUI.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.timeMbColumnHeader,
            this.messMbColumnHeader});
            this.mbLogsListView.DataMember = null;
            this.mbLogsListView.Dock = Gizmox.WebGUI.Forms.DockStyle.Fill;
            this.mbLogsListView.HeaderStyle = Gizmox.WebGUI.Forms.ColumnHeaderStyle.Nonclickable;
            this.mbLogsListView.ItemsPerPage = 500;
            this.mbLogsListView.Location = new System.Drawing.Point(0, 28);
            this.mbLogsListView.Name = "mbLogsListView";
            this.mbLogsListView.Size = new System.Drawing.Size(780, 559);
            this.mbLogsListView.TabIndex = 1;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.columnHeader1.Text = "";
            this.columnHeader1.Visible = false;
            this.columnHeader1.Width = 3;
            // 
            // timeMbColumnHeader
            // 
            this.timeMbColumnHeader.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.timeMbColumnHeader.Text = "minibarlog.time";
            this.timeMbColumnHeader.Width = 150;
            // 
            // messMbColumnHeader
            // 
            this.messMbColumnHeader.Image = ((Gizmox.WebGUI.Common.Resources.ResourceHandle)(null));
            this.messMbColumnHeader.Text = "minibarlog.mess";
            this.messMbColumnHeader.Width = 500;
            // 
            // LogViewer
            // 
            this.Controls.Add(this.mbLogsListView);
            this.Controls.Add(this.refreshBtnToolBar);
            this.Size = new System.Drawing.Size(780, 587);
            this.Text = "MinibarLog";
            this.ResumeLayout(false);
        #endregion Component Designer generated code

        }

    }
}
