// Plain stand-in for the Visual WebGUI framework (Gizmox.WebGUI), written for this project: only
// the types and members the web UI (telvoTia) uses, with no renderer. This file holds the
// small types of Gizmox.WebGUI.Forms: enums (numbered as their Windows Forms namesakes where
// those exist), cursors, and the event arguments and handlers. Colours, fonts, sizes, points
// and ContentAlignment are System.Drawing's and are not defined here.

using System;

namespace Gizmox.WebGUI.Forms
{
    [Flags]
    public enum AnchorStyles
    {
        None = 0,
        Top = 1,
        Left = 4,
        Right = 8
    }

    public enum DockStyle
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Fill = 5
    }

    public enum BorderStyle
    {
        None,
        FixedSingle,
        Fixed3D,
        Inset
    }

    public enum FlatStyle
    {
        Flat = 0,
        Standard = 2
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 2
    }

    public enum CheckState
    {
        Unchecked = 0,
        Checked = 1
    }

    public enum ComboBoxStyle
    {
        DropDownList = 2
    }

    public enum SelectionMode
    {
        One = 1,
        MultiSimple = 2,
        MultiExtended = 3
    }

    public enum FormBorderStyle
    {
        FixedSingle = 1,
        FixedDialog = 3
    }

    public enum FormStartPosition
    {
        CenterParent = 4
    }

    public enum PictureBoxSizeMode
    {
        Normal = 0,
        CenterImage = 3
    }

    public enum ToolBarAppearance
    {
        Normal = 0
    }

    public enum ColumnHeaderStyle
    {
        Nonclickable = 1
    }

    /// <summary>Which keys the client reports to the server; Enter and EnterKey are one value.</summary>
    [Flags]
    public enum KeyFilter
    {
        None = 0,
        Enter = 1,
        EnterKey = Enter
    }

    public enum Keys
    {
        None = 0,
        Enter = 13
    }

    public enum MessageBoxButtons
    {
        OK = 0
    }

    public enum MessageBoxIcon
    {
        Error = 16,
        Warning = 48,
        Information = 64
    }

    public enum DialogResult
    {
        OK = 1
    }

    /// <summary>A mouse pointer shape, named as the browser names it.</summary>
    public class Cursor
    {
        internal Cursor(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class Cursors
    {
        public static readonly Cursor Default = new Cursor("default");
        public static readonly Cursor Arrow = new Cursor("default");
        public static readonly Cursor Hand = new Cursor("pointer");
        public static readonly Cursor WaitCursor = new Cursor("wait");
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyCode)
        {
            KeyCode = keyCode;
        }

        public Keys KeyCode { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyPressEventArgs : EventArgs
    {
        public KeyPressEventArgs(char keyChar)
        {
            KeyChar = keyChar;
        }

        public char KeyChar { get; private set; }
    }

    public delegate void KeyPressEventHandler(object sender, KeyPressEventArgs e);

    /// <summary>Arguments of ToolBar.Click: the button that was clicked.</summary>
    public class ToolBarItemEventArgs : EventArgs
    {
        public ToolBarItemEventArgs(ToolBarButton toolBarButton)
        {
            ToolBarButton = toolBarButton;
        }

        public ToolBarButton ToolBarButton { get; private set; }
    }

    public delegate void ToolBarItemHandler(object objSource, ToolBarItemEventArgs objArgs);
}
