/*
 * Shows telephone extensions as hotel-room rows in a list, filtered by the view kind given at
 * construction: all rooms, empty rooms, occupied rooms or rooms with wake-up calls. OnLoad fills
 * the list once from the current tenant's extensions. After that, the main form pushes changes
 * through RefreshUserControl or UpdateList, which insert, refresh or remove single rows. Two maps
 * stay in step with the list: one from extension to its row, and one from number to extension,
 * which also holds extensions filtered out of this view. Selection changes go to the main form
 * together with a flag telling whether the room has a pending wake-up call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gizmox.WebGUI.Forms;
using Support;
using TCX.Configuration;
using telvoTia.Base_Controls;
using LoggerNet;


namespace telvoTia
{
    /// <summary>
    /// Each row has eight cells in column order: a hidden blank cell, number, name, availability,
    /// voicemail total, external-call state, wake-up time and room status. The cell indexes 1 to 7
    /// used below follow that order from InitializeComponent.
    /// </summary>
    public class RoomsCtrl : BaseControl
    {
        private System.ComponentModel.IContainer components;
        private Gizmox.WebGUI.Forms.ListView extListView;
        private Gizmox.WebGUI.Forms.ColumnHeader columnHeader1;
        private Gizmox.WebGUI.Forms.ColumnHeader roomNumber;
        private Gizmox.WebGUI.Forms.ColumnHeader guestName;
        private Gizmox.WebGUI.Forms.ColumnHeader dnd;
        private Gizmox.WebGUI.Forms.ColumnHeader messages;
        private Gizmox.WebGUI.Forms.ColumnHeader externalCalls;
        private Gizmox.WebGUI.Forms.ColumnHeader wakeupTime;
        private Gizmox.WebGUI.Forms.ColumnHeader roomStatus;
        /// <summary>
        /// Owner form; it supplies the shared wake-up call dictionary keyed by extension number and
        /// receives the selection and disable calls.
        /// </summary>
        private PhoneSysMainForm _mainForm;
        /// <summary>
        /// Translated once in the constructor and reused for every row.
        /// </summary>
        private string _availableStr;
        private string _awayStr;
        private string _blockedStr;
        /// <summary>
        /// Maps each displayed extension to its row, keyed through IEqDNComparer; it holds only
        /// extensions that passed the view filters.
        /// </summary>
        private Dictionary<DN, ListViewItem> _dnToItem;
        /// <summary>
        /// Maps each extension seen to its number; it is filled before filtering, so number lookups
        /// also find rooms not shown in this view.
        /// </summary>
        private Dictionary<string, Extension> _numberToExt;
        private NodeType _dispType;

        /// <summary>
        /// Counts VisibleChanged events; only the second one disables the main form's controls.
        /// </summary>
        private int _visibleChanges;


        /// <summary>
        /// Drops the map references before the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _numberToExt = null;
            _dnToItem = null;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region WinForms Designer Generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.extListView = new Gizmox.WebGUI.Forms.ListView();
            this.columnHeader1 = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.roomNumber = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.guestName = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.dnd = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.messages = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.externalCalls = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.wakeupTime = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.roomStatus = new Gizmox.WebGUI.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // extListView
            // 
            this.extListView.Anchor = Gizmox.WebGUI.Forms.AnchorStyles.None;
            this.extListView.Columns.AddRange(new Gizmox.WebGUI.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.roomNumber,
            this.guestName,
            this.dnd,
            this.messages,
            this.externalCalls,
            this.wakeupTime,
            this.roomStatus});
            this.extListView.DataMember = null;
            this.extListView.Dock = Gizmox.WebGUI.Forms.DockStyle.Top;
            this.extListView.HeaderStyle = Gizmox.WebGUI.Forms.ColumnHeaderStyle.Nonclickable;
            this.extListView.ItemsPerPage = 20;
            this.extListView.Location = new System.Drawing.Point(0, 0);
            this.extListView.MultiSelect = false;
            this.extListView.Name = "extListView";
            this.extListView.Size = new System.Drawing.Size(924, 453);
            this.extListView.TabIndex = 0;
            this.extListView.SelectedIndexChanged += new System.EventHandler(this.extListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Image = null;
            this.columnHeader1.Text = "";
            this.columnHeader1.TextAlign = Gizmox.WebGUI.Forms.HorizontalAlignment.Center;
            this.columnHeader1.Visible = false;
            this.columnHeader1.Width = 2;
            // 
            // roomNumber
            // 
            this.roomNumber.Image = null;
            this.roomNumber.Text = "roomctrl.listview.roomno";
            this.roomNumber.Width = 100;
            // 
            // guestName
            // 
            this.guestName.Image = null;
            this.guestName.Text = "roomctrl.listview.guestname";
            this.guestName.Width = 150;
            // 
            // dnd
            // 
            this.dnd.Image = null;
            this.dnd.Text = "roomctrl.listview.dnd";
            this.dnd.Width = 100;
            // 
            // messages
            // 
            this.messages.Image = null;
            this.messages.Text = "roomctrl.listview.mess";
            this.messages.Width = 100;
            // 
            // externalCalls
            // 
            this.externalCalls.Image = null;
            this.externalCalls.Text = "roomctrl.listview.extcall";
            this.externalCalls.Width = 100;
            // 
            // wakeupTime
            // 
            this.wakeupTime.Image = null;
            this.wakeupTime.Text = "roomctrl.listview.wakeuptime";
            this.wakeupTime.Width = 180;
            // 
            // roomStatus
            // 
            this.roomStatus.Image = null;
            this.roomStatus.Text = "roomctrl.listview.roomstatus";
            this.roomStatus.Width = 180;
            // 
            // RoomsUserControl
            // 
            this.Controls.Add(this.extListView);
            this.Size = new System.Drawing.Size(924, 453);
            this.Text = "RoomsUserControl";
            this.VisibleChanged += new System.EventHandler(this.RoomsCtrl_VisibleChanged);
            this.ResumeLayout(false);
        }
        #endregion

        public RoomsCtrl(NodeType dispType, PhoneSysMainForm mainForm)
        {
            InitializeComponent();
            // The comparer is set before any rows exist, so every later Sort call orders rows
            // through it.
            extListView.ListViewItemSorter = new ExtItemsComparer();
            _dispType = dispType;
            _mainForm = mainForm;
            _dnToItem = new Dictionary<DN, ListViewItem>(new IEqDNComparer());
            _numberToExt = new Dictionary<string, Extension>();
            _availableStr = Language.GetTranslation("avail_str");
            _awayStr = Language.GetTranslation("away_str");
            _blockedStr = Language.GetTranslation("block_str");
            _visibleChanges = 0;

            // Index 6 is the wake-up time column; the empty-rooms view never writes wake-up times,
            // so the column is hidden.
            if (_dispType == NodeType.EmptyRooms)
            {
                extListView.Columns[6].Visible = false;
            }
        }

        #region UserControl's Events
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                var curTenant = PhoneSystem.Root.GetTenants()[Utilities.CurrentTenant];
                Extension[] exts = curTenant.GetExtensions();

                // BeginUpdate and EndUpdate wrap the bulk add, and Sort runs once after the loop
                // instead of per row.
                extListView.BeginUpdate();
                foreach (Extension ext in exts)
                {
                    // Cached before the filters below, so FindExtension can resolve the numbers of
                    // hidden rooms too.
                    _numberToExt[ext.Number] = ext;
                    // Only the first group is checked; an extension with no groups always passes
                    // this filter.
                    if (ext.Groups.Length > 0 && !Utilities.ExistGroups.Contains(ext.Groups[0].Name))
                    {
                        continue;
                    }

                    // Check-in state decides membership for the empty and occupied views; the
                    // wake-up view needs an entry in the main form's dictionary.
                    if (_dispType == NodeType.EmptyRooms && Utilities.IsExtCheckedIn(ext))
                    {
                        continue;
                    }
                    if (_dispType == NodeType.OccupiedRooms && !Utilities.IsExtCheckedIn(ext))
                    {
                        continue;	
                    }
                    if (_dispType == NodeType.WakeUpCalls && !_mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                    {
                        continue;   
                    }

                    var lvi = new ListViewItem("");
                    lvi.SubItems.Add(ext.Number);
                    lvi.SubItems.Add(ext.FirstName + " " + ext.LastName);
                    lvi.SubItems.Add(ext.UserStatus == UserStatusType.Available ? _availableStr : _awayStr);
                    lvi.SubItems.Add(ext.VoiceMailBox.Total.ToString());
                    lvi.SubItems.Add(ext.Internal ? _blockedStr : _availableStr);
                    // A pending wake-up call is highlighted in red bold only in the all-rooms and
                    // occupied views.
                    if ((_dispType == NodeType.All || _dispType == NodeType.OccupiedRooms) && _mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                    {
                        lvi.BackColor = Color.Red;
                        lvi.Font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, ((byte)(178)));
                    }

                    // In the empty-rooms view, the wake-up cell stays blank even when the room has
                    // a wake-up entry.
                    if (_dispType != NodeType.EmptyRooms &&  _mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                    {
                        lvi.SubItems.Add(_mainForm.WakeUpCallDict[ext.Number].ToString("f", Utilities.EnCulture));
                    }
                    else
                    {
                        lvi.SubItems.Add(string.Empty);
                    }


                    // Room status comes from the ROOMSTAT property, looked up in the maid-code
                    // table for the current protocol. A missing property, protocol entry or code
                    // falls back to the not-specified text.
                    DNProperty prop = ext.GetPropertyByName("ROOMSTAT");
                    if (prop != null && Utilities.MaidCodeDict.ContainsKey(Utilities.CurrentProtocol) &&
                        Utilities.MaidCodeDict[Utilities.CurrentProtocol].ContainsKey(prop.Value))
                    {
                        lvi.SubItems.Add(Language.GetTranslation(Utilities.MaidCodeDict[Utilities.CurrentProtocol][prop.Value]));
                    }
                    else
                    {
                        lvi.SubItems.Add(Language.GetTranslation("roomstat.pms.notspecified"));
                    }
                    lvi.Tag = ext;
                    extListView.Items.Add(lvi);
                    _dnToItem[ext] = lvi;
                }
                extListView.EndUpdate();
                extListView.Sort();
            }
            catch (Exception ex)
            {
                // Load errors are shown to the user in a message box rather than logged, and
                // base.OnLoad still runs afterwards.
                MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error:" + ex.Message,
                    Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            base.OnLoad(e);
        }

        private void extListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // In the free version, selection is never forwarded to the main form.
            if (Utilities.IsFreeVersion)
            {
                return;
            }
            try
            {
                var lv = extListView.SelectedItem;
                if (_mainForm != null && lv != null)
                {
                    // The second argument is true in the wake-up view, or when the row carries the
                    // red wake-up highlight set by OnLoad, InsertExt or UpdateList.
                    _mainForm.ExtSelected(extListView.SelectedItem.Tag as Extension,_dispType == NodeType.WakeUpCalls || extListView.SelectedItem.BackColor == Color.Red);
                }
            } 
            catch (Exception ex)
            {
                Log.Error("Error when changing the selected index");
                Log.Exception(ex);
            } 
        }

        private void RoomsCtrl_VisibleChanged(object sender, EventArgs e)
        {
            // The first event is skipped. On the second, the main form disables its controls;
            // later events do nothing because the counter keeps growing.
            if (_visibleChanges == 1 && _mainForm != null)
            {
                _mainForm.DisableControls();
            }

            _visibleChanges++;
        }

        #endregion
        public Extension SelectedExt
        {
            get
            {
                // Returns null when nothing is selected or the selected row's Tag is not an
                // Extension.
                if (extListView.SelectedItem != null && extListView.SelectedItem.Tag is Extension)
                {
                    return extListView.SelectedItem.Tag as Extension;
                }
                return null;
            }
        }

        #region Updating List

        /// <summary>
        /// Removes the row from both the list and the row map, then clears the Tag before disposing
        /// the item.
        /// </summary>
        private void RemoveItem(Extension ext, ListViewItem item)
        {
            extListView.Items.Remove(item);
            _dnToItem.Remove(ext);

            item.Tag = null;
            item.Dispose();
        }
        /// <summary>
        /// Updates the list item of the given extension when a new user state is available, or inserts or removes
        /// the item depending on the displayed room type.
        /// </summary>
        /// <param name="ext">A reference to <see cref="Extension"/> object.</param>
        /// <param name="delWakeupCallArr">Indicates whether wakeup should be deleted from the list.</param> 
        public void UpdateList(Extension ext, params bool[] delWakeupCallArr)
        {
            try
            {
                // An unknown extension goes through InsertExt, which applies the view filters, so
                // an update may add a row or do nothing.
                if (!_dnToItem.ContainsKey(ext))
                {
                    RefreshUserControl(ext, EventType.Insert);
                    return;
                }
                bool isMaidCodeListed = false;

                bool sortFurther = false;

                var lvi = _dnToItem[ext];

                // Example: the row is tagged with number 101 but now receives an extension
                // numbered 102. Since 102 is not cached and 101 is, 101 is dropped before 102 is
                // stored.
                if (!_numberToExt.ContainsKey(ext.Number) && _numberToExt.ContainsKey((lvi.Tag as DN).Number))
                {
                    //numbers are different quite possible when DN have been changed.
                    _numberToExt.Remove((lvi.Tag as DN).Number);
                }

                _numberToExt[ext.Number] = ext;

                // A change in check-in state, or a requested wake-up deletion, can take the room
                // out of this view; the row is then removed instead of refreshed.
                switch (_dispType)
                {
                    case NodeType.OccupiedRooms:
                        if (!Utilities.IsExtCheckedIn(ext))
                        {
                            RemoveItem(ext, lvi);
                            //because we've removed item, we don't need to update it
                            return;
                        }
                        break;
                    case NodeType.EmptyRooms:
                        if (Utilities.IsExtCheckedIn(ext))
                        {
                            RemoveItem(ext, lvi);
                            return;
                        }
                        break;
                    case NodeType.WakeUpCalls:
                        if (delWakeupCallArr.Length > 0 && delWakeupCallArr[0])
                        {
                            RemoveItem(ext, lvi);
                            return;
                        }
                        break;
                }

                // Only a number change can move the row, so sorting waits until the end and is
                // skipped otherwise.
                if(lvi.SubItems[1].Text != ext.Number)
                {
                    lvi.SubItems[1].Text = ext.Number;
                    sortFurther = true;
                }
                // Unlike the insert paths, the name is trimmed here, so a blank first or last name
                // leaves no stray space.
                lvi.SubItems[2].Text = (ext.FirstName + " " + ext.LastName).Trim();
                lvi.SubItems[3].Text = ext.UserStatus != UserStatusType.Available ? _awayStr : _availableStr;
                lvi.SubItems[4].Text = ext.VoiceMailBox.Total.ToString();
                lvi.SubItems[5].Text = ext.Internal ? _blockedStr : _availableStr;
                lvi.Tag = ext;

                // Assigning through the indexer keeps the old key object for an equal key.
                // Removing the entry first makes the new extension instance the stored key.
                _dnToItem.Remove(ext);
                _dnToItem[ext] = lvi;

                // Clears the highlight and wake-up cell when deletion is requested or the main
                // form has no wake-up entry; a requested deletion also removes the entry from the
                // shared dictionary. Example: with the flag true and an entry for 101, the entry
                // is removed, the row turns white, and the re-highlight check below fails.
                if ((delWakeupCallArr.Length > 0 && delWakeupCallArr[0]) || !_mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                {
                    if (_mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                    {
                        _mainForm.WakeUpCallDict.Remove(ext.Number);
                    }
                    lvi.BackColor = Color.White;
                    lvi.Font = null;
                    // Each index is checked before writing.
                    if (lvi.SubItems.Count > 6)
                    {
                        lvi.SubItems[6].Text = string.Empty;
                    }
                }

                if ((_dispType == NodeType.All || _dispType == NodeType.OccupiedRooms) && _mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                {
                    lvi.BackColor = Color.Red;
                    lvi.Font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, ((byte)(178)));
                }

                // The empty-rooms view never writes a time here, which matches its hidden column.
                if (_dispType != NodeType.EmptyRooms && _mainForm.WakeUpCallDict.ContainsKey(ext.Number) && lvi.SubItems.Count > 6)
                {
                    lvi.SubItems[6].Text = _mainForm.WakeUpCallDict[ext.Number].ToString("f", Utilities.EnCulture);
                }


                var maidCode = ext.GetPropertyByName("ROOMSTAT");
                if (maidCode != null)
                {
                    // Unlike OnLoad, this assumes the current protocol has an entry in
                    // MaidCodeDict; a missing one throws and is logged below.
                    bool contains = Utilities.MaidCodeDict[Utilities.CurrentProtocol].ContainsKey(maidCode.Value);
                    isMaidCodeListed = contains;
                    if (contains && lvi.SubItems.Count > 7)
                    {
                        lvi.SubItems[7].Text = Language.GetTranslation(Utilities.MaidCodeDict[Utilities.CurrentProtocol][maidCode.Value]);
                    }
                }
                // This branch covers both a missing ROOMSTAT property and a code absent from the
                // protocol's table.
                if (maidCode == null || !isMaidCodeListed)
                {
                    if (lvi.SubItems.Count > 7)
                    {
                        lvi.SubItems[7].Text = Language.GetTranslation("roomstat.pms.notspecified");
                    }
                }

                if (sortFurther)
                {
                    extListView.Sort();
                }

                // If the refreshed row is the selected one, the selection handler runs again, so
                // the main form receives the updated extension and wake-up state.
                if (extListView.SelectedItem != null && lvi.Tag as DN == extListView.SelectedItem.Tag as DN)
                {
                    extListView_SelectedIndexChanged(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when updating the list");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// This functions determines wheither to update extensions details or add/remove depending on event type.
        /// </summary>
        public void RefreshUserControl(Extension ext, EventType evType)
        {
            try
            {
                // Update calls UpdateList without the deletion flag. Any other event type matches
                // no case and does nothing.
                switch (evType)
                {
                    case EventType.Insert:
                        InsertExt(ext);
                        break;
                    case EventType.Update:
                        UpdateList(ext);
                        break;
                    case EventType.Delete:
                        DeleteExt(ext);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when updating the list from events");
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Inserts a new extension item into a ListView and sorts the list
        /// </summary>
        private void InsertExt(Extension ext)
        {
            try
            {
                // Cached before filtering, as in OnLoad, so the number stays resolvable even if no
                // row is added.
                _numberToExt[ext.Number] = ext;
                // Applies the same group and view filters as OnLoad.
                if (ext.Groups.Length > 0 && !Utilities.ExistGroups.Contains(ext.Groups[0].Name))
                {
                    return;
                }
                if (_dispType == NodeType.EmptyRooms && Utilities.IsExtCheckedIn(ext) )
                {
                    return;
                }
                if (_dispType == NodeType.OccupiedRooms && !Utilities.IsExtCheckedIn(ext) )
                {
                    return;
                }
                if (_dispType == NodeType.WakeUpCalls && !_mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                {
                    return;   
                }

                ListViewItem lvi = new ListViewItem("");
                lvi.SubItems.Add(ext.Number);
                lvi.SubItems.Add(ext.FirstName + " " + ext.LastName);
                lvi.SubItems.Add(ext.UserStatus == UserStatusType.Available ? _availableStr : _awayStr);
                lvi.SubItems.Add(ext.VoiceMailBox.Total.ToString());
                lvi.SubItems.Add(ext.Internal ? _blockedStr : _availableStr);

                if ((_dispType == NodeType.All || _dispType == NodeType.OccupiedRooms) && _mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                {
                    lvi.BackColor = Color.Red;
                    lvi.Font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Point, ((byte)(178)));
                }

                // As in OnLoad, the wake-up cell is always added, so the room status lands at index 7.
                if (_dispType != NodeType.EmptyRooms && _mainForm.WakeUpCallDict.ContainsKey(ext.Number))
                {
                    lvi.SubItems.Add(_mainForm.WakeUpCallDict[ext.Number].ToString("f", Utilities.EnCulture));
                }
                else
                {
                    lvi.SubItems.Add(string.Empty);
                }
                DNProperty prop = ext.GetPropertyByName("ROOMSTAT");
                if (prop != null && Utilities.MaidCodeDict.ContainsKey(Utilities.CurrentProtocol) &&
                    Utilities.MaidCodeDict[Utilities.CurrentProtocol].ContainsKey(prop.Value))
                {
                    lvi.SubItems.Add(Language.GetTranslation(Utilities.MaidCodeDict[Utilities.CurrentProtocol][prop.Value]));
                }
                else
                {
                    lvi.SubItems.Add(Language.GetTranslation("roomstat.pms.notspecified"));
                }
                lvi.Tag = ext;
                extListView.Items.Add(lvi);
                _dnToItem[ext] = lvi;
                // The list is sorted after each insert because rows arrive one at a time here.
                extListView.Sort();
            }
            catch (Exception exc)
            {
                // Errors propagate to the caller; through RefreshUserControl they are logged
                // there.
                throw exc;
            }
        }

        /// <summary>
        /// Delete an extension item from a ListView.
        /// </summary>
        /// <param name="ext">An <see cref="Extension"/> to delete it from the list.</param>
        private void DeleteExt(Extension ext)
        {
            try
            {
                // The number is dropped from the cache even when the extension has no row in this
                // view.
                if (_numberToExt.ContainsKey(ext.Number))
                {
                    _numberToExt.Remove(ext.Number);
                }

                if (!_dnToItem.ContainsKey(ext))
                {
                    return;
                }

                // RemoveItem also clears the row-map entry, so a repeated delete returns early at
                // the check above.
                RemoveItem(ext, _dnToItem[ext]);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        /// <summary>
        /// Searches for the extension that has given DN.
        /// </summary>
        /// <param name="dnNumber">DN number.</param>
        /// <returns>An <see cref="Extension"/> object.</returns>
        public Extension FindExtension(string dnNumber)
        {
            try
            {
                if (_numberToExt.ContainsKey(dnNumber))
                {
                    return _numberToExt[dnNumber];
                }

                // Only the wake-up view falls back to scanning all tenant extensions when the
                // number is not cached; other views return null.
                if (_dispType == NodeType.WakeUpCalls)
                {
                    var exts = PhoneSystem.Root.GetTenants()[Utilities.CurrentTenant].GetExtensions();
                    foreach (Extension ext in exts)
                    {
                        if (ext.Number.Equals(dnNumber))
                        {
                            return ext;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error when searching for extension");
                Log.Exception(ex);
            }

            // Null means either that no extension was found or that a lookup failure occurred and
            // was logged.
            return null;
        }

        public NodeType DispType
        {
            get { return _dispType; }
        }
    }
}
