// Plain stand-in for the Visual WebGUI framework (Gizmox.WebGUI), written for this project: only
// the types and members the web UI (telvoTia) uses, with no renderer. This file holds the
// concrete controls of Gizmox.WebGUI.Forms as plain objects: labels, buttons, text and check
// boxes, panels, list controls (ComboBox, ListBox, CheckedListBox), ListView and ToolBar. How
// their events are raised is described at the top of Forms.cs.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Common.Resources;

namespace Gizmox.WebGUI.Forms
{
    public class Label : Control
    {
        public ContentAlignment TextAlign { get; set; }
    }

    /// <summary>A link; when its client action is "open", a click opens the action's URL through Link.Open.</summary>
    public class LinkLabel : Label
    {
        private string clientAction;
        private object[] clientArguments;

        public void RegisterClientAction(string action, params object[] arguments)
        {
            clientAction = action;
            clientArguments = arguments;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (clientAction == "open")
                Link.Open(clientArguments[0].ToString(), new LinkParameters { Target = "_blank" });
        }
    }

    public class Button : Control
    {
    }

    public class TextBox : Control
    {
        public event KeyEventHandler EnterKeyDown;

        public char PasswordChar { get; set; }
        public bool ReadOnly { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter && EnterKeyDown != null)
                EnterKeyDown(this, e);
        }
    }

    /// <summary>A check box; a click toggles Checked, and every change of Checked raises CheckedChanged.</summary>
    public class CheckBox : Control
    {
        private bool isChecked;

        public event EventHandler CheckedChanged;

        public FlatStyle FlatStyle { get; set; }
        public bool ThreeState { get; set; }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (CheckedChanged != null)
                    CheckedChanged(this, EventArgs.Empty);
            }
        }

        public CheckState CheckState
        {
            get { return Checked ? CheckState.Checked : CheckState.Unchecked; }
            set { Checked = value == CheckState.Checked; }
        }

        /// <summary>
        /// A click in this stub only flips between checked and unchecked and ignores ThreeState; a
        /// three-state check box in Windows Forms also passes through an indeterminate state, which
        /// this stub's CheckState cannot hold.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }
    }

    public class RadioButton : Control
    {
    }

    public class Panel : Control
    {
    }

    public class GroupBox : Control
    {
        public FlatStyle FlatStyle { get; set; }
    }

    public class PictureBox : Control
    {
        public ResourceHandle Image { get; set; }
        public PictureBoxSizeMode SizeMode { get; set; }
    }

    /// <summary>Tool tips are only drawn, so nothing is kept.</summary>
    public class ToolTip : Component
    {
        public ToolTip(IContainer container)
        {
            container.Add(this);
        }

        public void SetToolTip(Control control, string caption)
        {
        }
    }

    /// <summary>Base of the controls that list objects (shown by their ToString) and select among them.</summary>
    public abstract class ListControl : Control
    {
        protected ListControl()
        {
            Items = new ObjectCollection();
        }

        public event EventHandler SelectedIndexChanged;

        public ObjectCollection Items { get; private set; }

        /// <summary>The index of the first selected item, or -1.</summary>
        public int SelectedIndex
        {
            get { return Items.Selected.IndexOf(true); }
            set { ChangeSelection(value, true, true); }
        }

        public object SelectedItem
        {
            get { return SelectedIndex < 0 ? null : Items[SelectedIndex]; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        /// <summary>
        /// Sets the selection of the item at index (-1: no item); with only, every other item is
        /// unselected. Raises SelectedIndexChanged if anything changed.
        /// </summary>
        internal void ChangeSelection(int index, bool value, bool only)
        {
            if (index < -1 || index >= Items.Count)
                throw new ArgumentOutOfRangeException("index");
            bool changed = false;
            for (int i = 0; i < Items.Count; i++)
            {
                bool selected = i == index ? value : Items.Selected[i] && !only;
                if (Items.Selected[i] != selected)
                {
                    Items.Selected[i] = selected;
                    changed = true;
                }
            }
            if (changed && SelectedIndexChanged != null)
                SelectedIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>The items, each with its selected and checked state.</summary>
        public class ObjectCollection : Collection<object>
        {
            internal readonly List<bool> Selected = new List<bool>();
            internal readonly List<bool> Checked = new List<bool>();

            public void Add(object item, bool isChecked)
            {
                Add(item);
                Checked[Count - 1] = isChecked;
            }

            internal List<object> Where(List<bool> flags)
            {
                List<object> items = new List<object>();
                for (int i = 0; i < Count; i++)
                {
                    if (flags[i])
                        items.Add(this[i]);
                }
                return items;
            }

            protected override void InsertItem(int index, object item)
            {
                base.InsertItem(index, item);
                Selected.Insert(index, false);
                Checked.Insert(index, false);
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                Selected.RemoveAt(index);
                Checked.RemoveAt(index);
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                Selected.Clear();
                Checked.Clear();
            }
        }
    }

    public class ComboBox : ListControl
    {
        public ComboBoxStyle DropDownStyle { get; set; }
        public int DropDownWidth { get; set; }
    }

    public class ListBox : ListControl
    {
        public ListBox()
        {
            SelectionMode = SelectionMode.One;
        }

        public SelectionMode SelectionMode { get; set; }

        public IList<object> SelectedItems
        {
            get { return Items.Where(Items.Selected); }
        }

        /// <summary>Selects or unselects one item; with SelectionMode.One the others are unselected.</summary>
        public void SetSelected(int index, bool value)
        {
            ChangeSelection(index, value, SelectionMode == SelectionMode.One);
        }
    }

    public class CheckedListBox : ListBox
    {
        public IList<object> CheckedItems
        {
            get { return Items.Where(Items.Checked); }
        }

        /// <summary>
        /// This stub only stores the flag and raises no event; Windows Forms' CheckedListBox raises
        /// ItemCheck before an item's checked state changes.
        /// </summary>
        public void SetItemChecked(int index, bool value)
        {
            Items.Checked[index] = value;
        }
    }

    public class ColumnHeader
    {
        public ColumnHeader()
        {
            Text = string.Empty;
            Visible = true;
        }

        public ResourceHandle Image { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public HorizontalAlignment TextAlign { get; set; }

        /// <summary>The header's caption, the same as Text.</summary>
        public string Label
        {
            get { return Text; }
        }
    }

    /// <summary>
    /// A list of rows (ListViewItem) under column headers. Selecting a row (its Selected, or
    /// SelectedIndex) raises SelectedIndexChanged; Sort() orders the rows by ListViewItemSorter.
    /// </summary>
    public class ListView : Control
    {
        public ListView()
        {
            Columns = new ItemCollection<ColumnHeader>();
            Items = new ListViewItemCollection(this);
            MultiSelect = true;
        }

        public event EventHandler SelectedIndexChanged;

        public ItemCollection<ColumnHeader> Columns { get; private set; }
        public ListViewItemCollection Items { get; private set; }
        public string DataMember { get; set; }
        public ColumnHeaderStyle HeaderStyle { get; set; }
        public int ItemsPerPage { get; set; }
        public bool MultiSelect { get; set; }
        public IComparer ListViewItemSorter { get; set; }

        /// <summary>The first selected row, or null.</summary>
        public ListViewItem SelectedItem
        {
            get
            {
                foreach (ListViewItem item in Items)
                {
                    if (item.Selected)
                        return item;
                }
                return null;
            }
        }

        /// <summary>The index of the first selected row, or -1; setting it selects that row only.</summary>
        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set
            {
                if (value < -1 || value >= Items.Count)
                    throw new ArgumentOutOfRangeException("value");
                bool changed = false;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].selected != (i == value))
                    {
                        Items[i].selected = i == value;
                        changed = true;
                    }
                }
                if (changed)
                    OnSelectedIndexChanged();
            }
        }

        /// <summary>
        /// Empty in this stub, which draws nothing, so there is no redraw to hold back; the
        /// framework's ListView, like the Windows Forms one, defers repainting between BeginUpdate
        /// and EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>Orders the rows with ListViewItemSorter; without one the order stays.</summary>
        public void Sort()
        {
            if (ListViewItemSorter != null)
                Items.Sort(ListViewItemSorter);
        }

        /// <summary>A row's Selected changed: without MultiSelect a selected row unselects the others.</summary>
        internal void ItemSelectedChanged(ListViewItem item)
        {
            if (item.Selected && !MultiSelect)
            {
                foreach (ListViewItem other in Items)
                {
                    if (other != item)
                        other.selected = false;
                }
            }
            OnSelectedIndexChanged();
        }

        private void OnSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, EventArgs.Empty);
        }

        public class ListViewItemCollection : ItemCollection<ListViewItem>
        {
            private readonly ListView owner;

            internal ListViewItemCollection(ListView owner)
            {
                this.owner = owner;
            }

            public ListViewItem Add(string text)
            {
                ListViewItem item = new ListViewItem(text);
                Add(item);
                return item;
            }

            public ListViewItem Insert(int index, string text)
            {
                ListViewItem item = new ListViewItem(text);
                Insert(index, item);
                return item;
            }

            internal void Sort(IComparer comparer)
            {
                ((List<ListViewItem>)Items).Sort((x, y) => comparer.Compare(x, y));
            }

            protected override void Attach(ListViewItem item)
            {
                item.Owner = owner;
            }

            protected override void Detach(ListViewItem item)
            {
                item.Owner = null;
            }
        }
    }

    /// <summary>A row of a ListView: SubItems[0] holds the row's Text, the other cells follow.</summary>
    public class ListViewItem : IDisposable
    {
        internal bool selected;

        public ListViewItem(string text)
        {
            SubItems = new ListViewSubItemCollection();
            SubItems.Add(text);
        }

        public ListViewSubItemCollection SubItems { get; private set; }
        public object Tag { get; set; }
        public Color BackColor { get; set; }
        public Font Font { get; set; }
        internal ListView Owner { get; set; }

        public string Text
        {
            get { return SubItems[0].Text; }
            set { SubItems[0].Text = value; }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                selected = value;
                if (Owner != null)
                    Owner.ItemSelectedChanged(this);
            }
        }

        /// <summary>Nothing to free: the row is a plain object.</summary>
        public void Dispose()
        {
        }

        public class ListViewSubItem
        {
            public string Text { get; set; }
        }

        public class ListViewSubItemCollection : Collection<ListViewSubItem>
        {
            public ListViewSubItem Add(string text)
            {
                ListViewSubItem subItem = new ListViewSubItem { Text = text };
                Add(subItem);
                return subItem;
            }
        }
    }

    /// <summary>A tool bar; clicking one of its Buttons (ToolBarButton.PerformClick) raises its Click.</summary>
    public class ToolBar : Control
    {
        public ToolBar()
        {
            Buttons = new ToolBarButtonCollection(this);
        }

        public new event ToolBarItemHandler Click;

        public ToolBarButtonCollection Buttons { get; private set; }
        public ToolBarAppearance Appearance { get; set; }
        public bool DragHandle { get; set; }
        public bool DropDownArrows { get; set; }
        public ImageList ImageList { get; set; }
        public bool MenuHandle { get; set; }
        public bool RightToLeft { get; set; }
        public bool ShowToolTips { get; set; }

        internal void OnButtonClick(ToolBarButton button)
        {
            if (CanInteract && Click != null)
                Click(this, new ToolBarItemEventArgs(button));
        }

        public class ToolBarButtonCollection : ItemCollection<ToolBarButton>
        {
            private readonly ToolBar owner;

            internal ToolBarButtonCollection(ToolBar owner)
            {
                this.owner = owner;
            }

            protected override void Attach(ToolBarButton item)
            {
                item.Owner = owner;
            }

            protected override void Detach(ToolBarButton item)
            {
                item.Owner = null;
            }
        }
    }

    public class ToolBarButton
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string CustomStyle { get; set; }
        public ResourceHandle Image { get; set; }
        public string ImageKey { get; set; }
        public bool Pushed { get; set; }
        public int Size { get; set; }
        public string ToolTipText { get; set; }
        internal ToolBar Owner { get; set; }

        public void PerformClick()
        {
            if (Owner != null)
                Owner.OnButtonClick(this);
        }
    }

    /// <summary>A list of images for a tool bar; none is used here.</summary>
    public class ImageList
    {
    }
}
