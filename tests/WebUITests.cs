/*
 * Opens each page or dialog of the web UI by name, captures everything written to the console, and
 * checks that no exception text appeared and that one chosen text matches the expected string.
 * Show builds the page and sends forms through ShowDialog and user controls through PerformLoad.
 * The theory then finds the named control in the result and compares a title, control text or
 * column header, or clicks it and looks for the logged message box. Init runs before any page is
 * built.
 */
using System;
using System.IO;
using System.Xml;
using Gizmox.WebGUI.Forms;
using telvoTia;
using Xunit;
using static Tests.WebUISetup;

namespace Tests
{
    public class WebUITests
    {
        /// <summary>
        /// Each page and dialog loads on the stand-in without an error and shows its texts in the
        /// session's language (English by default). The text read is: "" the title, "name" a
        /// control's text, "name.N" column N of a list, "!name" the message a click on an empty
        /// form's button shows
        /// </summary>
        [Theory]
        [InlineData("LoginForm", "!LoginButton", "(Warning) Hotel Interface: Please enter a user name.")]
        [InlineData("RoomsCtrl", "extListView.1", "Room")]
        [InlineData("CheckIn", "", "Check in")]
        [InlineData("WakeupCalls", "wakeupCallsListView.2", "Wake-up time")]
        [InlineData("Configuration", "portPmsLabel", "PMS port")]
        [InlineData("SelectGroups", "selAllCheckBox", "Select all")]
        [InlineData("Activate3Cx", "!activateButton", "(Error) Hotel Interface: Please enter the licence key.")]
        [InlineData("AdminCredentials", "userLabel", "User name")]
        [InlineData("LogViewer", "mbLogsListView.1", "Time")]
        public void PageLoadsTranslated(string page, string text, string expected)
        {
            WebUISetup.Init();
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // Page errors and message boxes show up as console lines, so the asserts below read
            // them from this writer.
            Console.SetOut(output);
            try
            {
                Control shown = Show(page);
                Assert.DoesNotContain("An exception occurred", output.ToString());
                // "extListView.1" splits into control name "extListView" and column 1;
                // "!LoginButton" becomes just "LoginButton".
                string[] parts = text.TrimStart('!').Split('.');
                Control ctrl = Find<Control>(shown, parts[0]);
                if (text.StartsWith("!"))
                {
                    ctrl.PerformClick();
                    Assert.Contains("MessageBox " + expected, output.ToString());
                }
                else
                {
                    // Empty text reads the page's own title; "wakeupCallsListView.2" reads the
                    // header of column 2, and a plain name reads that control's Text.
                    Assert.Equal(expected, text == string.Empty ? shown.Text : parts.Length > 1 ? ((ListView)ctrl).Columns[int.Parse(parts[1])].Text : ctrl.Text);
                }
            }
            finally
            {
                // Restoring in finally keeps later tests from writing into this StringWriter when
                // an assertion throws.
                Console.SetOut(stdout);
            }
        }

        private static Control Show(string page)
        {
            switch (page)
            {
                case "LoginForm": return ShowForm(new LoginForm());
                case "CheckIn": return ShowForm(new CheckIn(null));
                case "WakeupCalls":
                    XmlDocument calls = new XmlDocument();
                    // Gives the dialog one wake-up call, for room 101, to list.
                    calls.LoadXml("<WakeUpCalls><WakeUpCall Number=\"101\">2030-01-01 07:30</WakeUpCall></WakeUpCalls>");
                    return ShowForm(new WakeupCalls(calls));
                case "SelectGroups": return ShowForm(new SelectGroups(new Configuration(), null));
                case "RoomsCtrl": return LoadPage(new RoomsCtrl(NodeType.All, new PhoneSysMainForm()));
                case "Configuration": return LoadPage(new Configuration());
                case "Activate3Cx": return LoadPage(new Activate3Cx());
                case "AdminCredentials": return LoadPage(new AdminCredentials());
                // Any name not matched above, "LogViewer" included, opens the log viewer on this
                // relative path.
                default: return LoadPage(new LogViewer(@"Data\Logs\Minibar.log"));
            }
        }

        private static Control ShowForm(Form form)
        {
            form.ShowDialog();
            return form;
        }

        private static Control LoadPage(UserControl page)
        {
            page.PerformLoad();
            return page;
        }
    }
}
