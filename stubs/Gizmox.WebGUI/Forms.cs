// Plain stand-in for the Visual WebGUI framework (Gizmox.WebGUI), written for this project: only
// the types and members the web UI (telvoTia) uses, with no renderer. Controls are plain
// objects; nothing is drawn and no HTML is made. This file holds the base classes (Component,
// Control, ContainerControl, Form, UserControl, LogonForm), the session and context, and the
// framework's services: Application, MessageBox, Link, OpenFileDialog.
//
// How a caller drives it, as a user would:
// - Load: Form.Show() and Form.ShowDialog() show the form and raise Load (OnLoad) on it and then,
//   parents first, on every UserControl inside it. A UserControl added to the Controls of a shown
//   form (or of a loaded control tree) is loaded at once; a UserControl on its own is loaded by
//   its PerformLoad(). Load is raised once per control. Form.Close() hides the form.
// - Application.OpenForms lists the forms shown and not closed, Application.OpenFileDialogs the
//   file dialogs waiting for an upload (answer them with OpenFileDialog.PerformFileOk).
// - Control.PerformClick / PerformDoubleClick / PerformKeyDown / PerformKeyPress raise the
//   events a user's action would; they do nothing on a control the user cannot reach (disabled
//   or hidden, itself or a parent; a form is hidden until shown). ToolBarButton.PerformClick raises its ToolBar's Click.
//   Setting CheckBox.Checked raises CheckedChanged, setting SelectedIndex / SelectedItem raises
//   SelectedIndexChanged (only when the selection changes).
// - Component.PerformEvent(type) delivers a client event to FireEvent.
// - MessageBox.Show writes "MessageBox (icon) caption: text" to standard output and returns OK.
// - Link.Open records the URL in Link.Opened and writes "Link.Open (target): url" to standard
//   output; VWGContext.Redirect records and writes the URL the same way.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Common.Gateways;
using Gizmox.WebGUI.Common.Interfaces;
using Gizmox.WebGUI.Common.Resources;
using Gizmox.WebGUI.Forms.Layout;

namespace Gizmox.WebGUI.Forms
{
    /// <summary>Base of everything the framework keeps per session: controls and components.</summary>
    public class Component : System.ComponentModel.Component
    {
        public IContext Context
        {
            get { return VWGContext.Current; }
        }

        public ISession Session
        {
            get { return Context.Session; }
        }

        /// <summary>Delivers a client event of the given type to FireEvent, as the browser would.</summary>
        public void PerformEvent(string type)
        {
            FireEvent(new ClientEvent(type));
        }

        protected virtual void FireEvent(IEvent objEvent)
        {
        }

        /// <summary>Would register the component with the client; there is no client here.</summary>
        protected void RegisterSelf()
        {
        }

        protected void UnRegisterSelf()
        {
        }

        /// <summary>Would call a client-side method; writes the call to standard output.</summary>
        protected void InvokeMethodWithId(string methodName, params object[] args)
        {
            Console.WriteLine("InvokeMethod: " + GetType().Name + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        private class ClientEvent : IEvent
        {
            public ClientEvent(string type)
            {
                Type = type;
            }

            public string Type { get; private set; }
        }
    }

    /// <summary>A control: a node of the control tree with its properties and user events.</summary>
    public class Control : Component
    {
        private static Control focused;
        private bool visible = true;
        private bool shown;

        public Control()
        {
            Controls = new ControlCollection(this);
            Text = string.Empty;
            Enabled = true;
            Anchor = AnchorStyles.Top | AnchorStyles.Left;
        }

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event EventHandler VisibleChanged;
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;

        public ControlCollection Controls { get; private set; }
        public Control Parent { get; private set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public DockStyle Dock { get; set; }
        public AnchorStyles Anchor { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color BorderColor { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public int BorderWidth { get; set; }
        public Font Font { get; set; }
        public Cursor Cursor { get; set; }
        public int TabIndex { get; set; }
        public KeyFilter KeyFilter { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                if (VisibleChanged != null)
                    VisibleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>True for the control that was focused last.</summary>
        public bool Focused
        {
            get { return focused == this; }
        }

        public bool Focus()
        {
            focused = this;
            return true;
        }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformClick()
        {
            if (CanInteract)
                OnClick(EventArgs.Empty);
        }

        public void PerformDoubleClick()
        {
            if (CanInteract && DoubleClick != null)
                DoubleClick(this, EventArgs.Empty);
        }

        /// <summary>Raises KeyDown (on a TextBox, EnterKeyDown too for the Enter key).</summary>
        public void PerformKeyDown(Keys key)
        {
            if (CanInteract)
                OnKeyDown(new KeyEventArgs(key));
        }

        public void PerformKeyPress(char keyChar)
        {
            if (CanInteract && KeyPress != null)
                KeyPress(this, new KeyPressEventArgs(keyChar));
        }

        /// <summary>Whether a user can reach the control: it and all its parents are enabled and visible.</summary>
        internal bool CanInteract
        {
            get { return Enabled && Visible && (Parent == null || Parent.CanInteract); }
        }

        /// <summary>Whether the control is in a tree whose top was shown (Form.Show, UserControl.PerformLoad).</summary>
        internal bool IsShown
        {
            get { return Parent != null ? Parent.IsShown : shown; }
        }

        /// <summary>Marks the control as shown or not; once shown, its whole tree is loaded.</summary>
        internal void SetShown(bool value)
        {
            shown = value;
            if (value)
                LoadTree();
        }

        /// <summary>Loads this control, then the controls below it (a copy: Load may change them).</summary>
        internal void LoadTree()
        {
            LoadOnce();
            foreach (Control child in new List<Control>(Controls))
                child.LoadTree();
        }

        internal virtual void LoadOnce()
        {
        }

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        /// <summary>Disposes the child controls and takes the control out of its parent.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Control child in new List<Control>(Controls))
                    child.Dispose();
                if (Parent != null)
                    Parent.Controls.Remove(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>The child controls; adding one sets its Parent (taking it from an old one) and loads it when the tree is shown.</summary>
        public class ControlCollection : ArrangedElementCollection
        {
            private readonly Control owner;

            internal ControlCollection(Control owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, Control item)
            {
                if (item.Parent != null)
                    item.Parent.Controls.Remove(item);
                base.InsertItem(Math.Min(index, Count), item);
            }

            protected override void Attach(Control item)
            {
                item.Parent = owner;
                if (owner.IsShown)
                    item.LoadTree();
            }

            protected override void Detach(Control item)
            {
                item.Parent = null;
            }
        }
    }

    /// <summary>A list of items that tells its subclass of every item that joins (Attach) or leaves (Detach).</summary>
    public class ItemCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        public void AddRange(T[] items)
        {
            foreach (T item in items)
                Add(item);
        }

        protected virtual void Attach(T item)
        {
        }

        protected virtual void Detach(T item)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Detach(item);
        }

        protected override void SetItem(int index, T item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void ClearItems()
        {
            List<T> old = new List<T>(this);
            base.ClearItems();
            foreach (T item in old)
                Detach(item);
        }
    }

    /// <summary>A control with a Load event, raised once when the control is first shown.</summary>
    public class ContainerControl : Control
    {
        private bool loaded;

        public event EventHandler Load;

        public bool AutoScroll { get; set; }

        internal override void LoadOnce()
        {
            if (loaded)
                return;
            loaded = true;
            OnLoad(EventArgs.Empty);
        }

        protected virtual void OnLoad(EventArgs e)
        {
            if (Load != null)
                Load(this, e);
        }
    }

    public class UserControl : ContainerControl
    {
        /// <summary>Shows the control on its own: raises Load on it and the controls below it.</summary>
        public void PerformLoad()
        {
            SetShown(true);
        }
    }

    /// <summary>A form; hidden until Show or ShowDialog. ShowDialog does not wait: the web client never blocks.</summary>
    public class Form : ContainerControl
    {
        public Form()
        {
            Visible = false;
        }

        public Button CancelButton { get; set; }
        public FormBorderStyle FormBorderStyle { get; set; }
        public bool MaximizeBox { get; set; }
        public bool MinimizeBox { get; set; }
        public FormStartPosition StartPosition { get; set; }

        public void Show()
        {
            Visible = true;
            if (!Application.OpenForms.Contains(this))
                Application.OpenForms.Add(this);
            SetShown(true);
        }

        public void ShowDialog()
        {
            Show();
        }

        public void Close()
        {
            Application.OpenForms.Remove(this);
            Visible = false;
            SetShown(false);
        }
    }

    public static class Application
    {
        /// <summary>The forms shown and not closed, in the order they were shown.</summary>
        public static List<Form> OpenForms { get; } = new List<Form>();

        /// <summary>The file dialogs shown and not yet answered.</summary>
        public static List<OpenFileDialog> OpenFileDialogs { get; } = new List<OpenFileDialog>();
    }

    /// <summary>The user's answer is not awaited: the box is written to standard output and OK returned.</summary>
    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.WriteLine("MessageBox (" + icon + ") " + caption + ": " + text);
            return DialogResult.OK;
        }
    }

    /// <summary>Opens links in the browser: here the URL is recorded in Opened and written to standard output.</summary>
    public static class Link
    {
        public static List<string> Opened { get; } = new List<string>();

        public static void Open(string url, LinkParameters parameters)
        {
            Opened.Add(url);
            Console.WriteLine("Link.Open (" + parameters.Target + "): " + url);
        }

        public static void Open(GatewayReference reference, LinkParameters parameters)
        {
            Open(reference.ToString(), parameters);
        }
    }

    /// <summary>
    /// The context of the running session. Current is one per process, made on first use; a host
    /// or a test may set its own (e.g. with an HttpContext for gateway requests).
    /// </summary>
    public class VWGContext : IContext
    {
        private static VWGContext current;
        private readonly HttpContext httpContext;

        public VWGContext()
            : this(null)
        {
        }

        public VWGContext(HttpContext httpContext)
        {
            this.httpContext = httpContext;
            Session = new VWGSession();
        }

        public static VWGContext Current
        {
            get
            {
                if (current == null)
                    current = new VWGContext();
                return current;
            }
            set { current = value; }
        }

        /// <summary>The HttpContext given, else that of the current ASP.NET request (null outside one).</summary>
        public HttpContext HttpContext
        {
            get { return httpContext ?? HttpContext.Current; }
        }

        public ISession Session { get; private set; }

        /// <summary>The URL of the last Redirect, or null.</summary>
        public string RedirectUrl { get; private set; }

        public void Redirect(string url)
        {
            RedirectUrl = url;
            Console.WriteLine("Redirect: " + url);
        }
    }

    /// <summary>
    /// The session's bag of values; a missing key reads as null. A host keeps it in the ASP.NET
    /// session under "WebGUI.Session", where the project's security module looks for it.
    /// </summary>
    public class VWGSession : ISession
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                return values.TryGetValue(key, out value) ? value : null;
            }
            set { values[key] = value; }
        }

        public bool IsLoggedOn { get; set; }
    }

    /// <summary>A file upload dialog; ShowDialog does not wait, PerformFileOk delivers the user's files.</summary>
    public class OpenFileDialog
    {
        public OpenFileDialog()
        {
            Files = new List<HttpPostedFileHandle>();
        }

        public event CancelEventHandler FileOk;

        public bool Multiselect { get; set; }
        public int MaxFileSize { get; set; }
        public string Title { get; set; }
        public List<HttpPostedFileHandle> Files { get; private set; }

        public void ShowDialog()
        {
            Application.OpenFileDialogs.Add(this);
        }

        /// <summary>The user uploaded these files and pressed OK: fills Files and raises FileOk.</summary>
        public void PerformFileOk(params HttpPostedFileHandle[] files)
        {
            Application.OpenFileDialogs.Remove(this);
            Files.Clear();
            Files.AddRange(files);
            if (FileOk != null)
                FileOk(this, new CancelEventArgs());
        }
    }

    /// <summary>A control that writes itself as HTML when printed.</summary>
    public interface IPrintableControl
    {
        void Print(HtmlTextWriter objHtmlWriter);
    }
}

namespace Gizmox.WebGUI.Forms.Layout
{
    /// <summary>The controls a layout arranges; Control.ControlCollection builds on it.</summary>
    public class ArrangedElementCollection : ItemCollection<Control>
    {
    }
}

namespace Gizmox.WebGUI.Forms.Authentication
{
    /// <summary>Base of the form shown to a session that is not logged on.</summary>
    public class LogonForm : Form
    {
    }
}
