/*
 * Works with browser-side script. Methods send named commands to the client through
 * InvokeMethodWithId, and a "LogSesOut" event coming back from the client raises LogOutEvent.
 * Register and Unregister call the base registration methods for this component. FireEvent handles
 * only that one event type and passes every other event to the base class.
 */
using System;
using System.ComponentModel;
using Gizmox.WebGUI.Common.Interfaces;
using Gizmox.WebGUI.Forms;
using Gizmox.WebGUI.Common;

namespace telvoTia
{
    public class SessionTimeOut : Gizmox.WebGUI.Forms.Component
    {
        private System.ComponentModel.IContainer components;

        public delegate void LogOutFct();
        /// <summary>
        /// Raised when the client reports "LogSesOut"; nothing happens if no handler is attached.
        /// </summary>
        public event LogOutFct LogOutEvent;
        
        #region Constructor
        public SessionTimeOut()
        {
            InitializeComponent();
        }
        #endregion

        public void Register()
        {
            RegisterSelf();
        }

        public void SetTimeOut(int timeOut)
        {
            // The timeout value is passed to the client unchanged.
            InvokeMethodWithId("InitSessTimeOut", new object[] { timeOut });
        }

        #region Clipboard
        public void CopyToClipBoard(string str)
        {
            // Only the empty string is held back; any other value, including null, is sent.
            if (str != string.Empty)
                InvokeMethodWithId("CopyToClipBoard", new object[] { str });
        }
        #endregion

        public void LogOut()
        {
            InvokeMethodWithId("LogOut", new object[] { });
        }

        public void Unregister()
        {
            UnRegisterSelf();
        }

        protected override void FireEvent(IEvent objEvent)
        {
            switch (objEvent.Type)
            {
                case "LogSesOut":
                    {
                        if (LogOutEvent != null)
                            LogOutEvent();
                        break;
                    }
                // Any other event type gets the base component's handling.
                default:
                    {
                        base.FireEvent(objEvent);
                        break;
                    }
            }
        }

        protected override void Dispose(bool disposing)
        {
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
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }

}
