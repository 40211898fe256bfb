using System;
using System.Collections.Generic;
using Gizmox.WebGUI.Forms;
using LoggerNet;
using TCX.Configuration;

namespace telvoTia
{
    /// <summary>
    /// The main form: the pages show in its content panel, and its room actions (check-in,
    /// wake-up calls) follow the room selected in the rooms list.
    /// </summary>
    public class PhoneSysMainForm : Form
    {
        private Panel contentPanel;
        private Button checkInButton;
        private Button wakeupButton;
        private Extension _selectedExt;

        /// <summary>
        /// The pending wake-up calls: room number -> time
        /// </summary>
        public Dictionary<string, DateTime> WakeUpCallDict = new Dictionary<string, DateTime>();

        public PhoneSysMainForm()
        {
            contentPanel = new Panel();
            contentPanel.Name = "contentPanel";
            contentPanel.Dock = DockStyle.Fill;
            checkInButton = new Button();
            checkInButton.Name = "checkInButton";
            checkInButton.Text = "checkindlg.title";
            wakeupButton = new Button();
            wakeupButton.Name = "wakeupButton";
            wakeupButton.Text = "wakeupcalls.title";
            Controls.Add(contentPanel);
            Controls.Add(checkInButton);
            Controls.Add(wakeupButton);
            DisableControls();
        }

        /// <summary>
        /// The room selected in the rooms list: a free room can be checked in, a room with a
        /// wake-up call has its calls to edit.
        /// </summary>
        public void ExtSelected(Extension ext, bool hasWakeUp)
        {
            _selectedExt = ext;
            checkInButton.Enabled = ext != null && !Utilities.IsExtCheckedIn(ext);
            wakeupButton.Enabled = ext != null && hasWakeUp;
        }

        /// <summary>
        /// No room is selected: the room actions are off.
        /// </summary>
        public void DisableControls()
        {
            _selectedExt = null;
            checkInButton.Enabled = false;
            wakeupButton.Enabled = false;
        }

        /// <summary>
        /// Makes the extension's forwarding profile of that name current; without one of that
        /// name the current profile stays and an error is logged.
        /// </summary>
        public static void SetCurrProf(Extension ext, string profileName)
        {
            FwdProfile fwdProf = Array.Find(ext.FwdProfiles, p => p.Name == profileName);
            if (fwdProf != null)
            {
                ext.CurrentProfile = fwdProf;
            }
            else
            {
                Log.Error(String.Format("The profile couldn't be set because the '{0}' profile doesn't exists", profileName));
            }
        }
    }
}
