using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using Gizmox.WebGUI.Forms;
using telvoTia;

namespace WebUIHost
{
    /// <summary>
    /// Does the Visual WebGUI host's part for the web UI: runs telvoTia with its web.config as the
    /// application's configuration, gives each typed command (one browser request) an HttpContext
    /// for forms authentication, shows LoginForm and, once logged in, PhoneSysMainForm. Commands
    /// on standard input act on the named controls of the topmost form:
    ///   type NAME TEXT | click NAME | choose NAME ITEM | list NAME | show | quit
    ///   event TYPE    - a client event (LogSesOut) to the session time-out component
    /// Outside a real ASP.NET host, Mono's web configuration does not find the folder's web.config:
    /// forms authentication takes the machine's defaults (cookie .ASPXAUTH, /default.aspx), and once
    /// it has read them, appSettings (AvProfile) are read from the machine's configuration too.
    /// </summary>
    class Program : MarshalByRefObject
    {
        static void Main()
        {
            // As ASP.NET's ApplicationHost does: an application domain for the folder, with its
            // web.config and the hosting values System.Web reads (the assemblies stay beside it).
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain app = AppDomain.CreateDomain("telvoTia", null, new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "web.config") });
            app.SetData(".appDomain", "*");
            app.SetData(".appPath", dir);
            app.SetData(".appVPath", "/");
            app.SetData(".appId", "telvoTia");
            app.SetData(".hostingVirtualPath", "/");
            app.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            ((Program)app.CreateInstanceAndUnwrap(typeof(Program).Assembly.FullName, typeof(Program).FullName)).Run();
        }

        public void Run()
        {
            NewRequest();
            new LoginForm().Show();
            PhoneSysMainForm main = null;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line);
                string[] words = line.Trim().Split(new[] { ' ' }, 3);
                Form top = Application.OpenForms.LastOrDefault();
                NewRequest();
                try
                {
                    Run(words, top, main);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                HttpCookie cookie = HttpContext.Current.Response.Cookies.AllKeys.Contains(FormsAuthentication.FormsCookieName) ? HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName] : null;
                if (main == null && cookie != null && cookie.Value != string.Empty)
                {
                    VWGContext.Current.Session.IsLoggedOn = true;
                    top.Close();
                    main = new PhoneSysMainForm();
                    main.Show();
                }
                else if (main != null && !VWGContext.Current.Session.IsLoggedOn)
                {
                    main.Close();
                    main = null;
                    new LoginForm().Show();
                }
                if (Application.OpenForms.LastOrDefault() != top)
                {
                    Console.WriteLine("form: " + Application.OpenForms.LastOrDefault().GetType().Name + " \"" + Application.OpenForms.LastOrDefault().Text + "\"");
                }
            }
        }

        private static void NewRequest()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("PhoneSysMainForm.wgx", "http://localhost/PhoneSysMainForm.wgx", string.Empty), new HttpResponse(TextWriter.Null));
        }

        private static void Run(string[] words, Form top, PhoneSysMainForm main)
        {
            object ctrl = words.Length > 1 ? Find(top, words[1]) : null;
            string arg = words.Length > 2 ? words[2] : string.Empty;
            switch (words[0])
            {
                case "type": ((Control)ctrl).Text = arg; break;
                case "click":
                    if (ctrl is ToolBarButton) ((ToolBarButton)ctrl).PerformClick();
                    else ((Control)ctrl).PerformClick();
                    break;
                case "choose":
                    if (ctrl is ListView)
                        ((ListView)ctrl).SelectedIndex = ((ListView)ctrl).Items.IndexOf(((ListView)ctrl).Items.First(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text == arg)));
                    else
                        ((ListControl)ctrl).SelectedItem = ((ListControl)ctrl).Items.First(i => i.ToString() == arg);
                    break;
                case "list":
                    if (ctrl is ListView)
                        foreach (ListViewItem item in ((ListView)ctrl).Items)
                            Console.WriteLine((item.Selected ? "* " : "  ") + string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text)));
                    else
                        for (int i = 0; i < ((ListControl)ctrl).Items.Count; i++)
                            Console.WriteLine((i == ((ListControl)ctrl).SelectedIndex ? "* " : "  ") + (ctrl is CheckedListBox ? (((CheckedListBox)ctrl).CheckedItems.Contains(((ListControl)ctrl).Items[i]) ? "[x] " : "[ ] ") : "") + ((ListControl)ctrl).Items[i]);
                    break;
                case "show": Show(top, ""); break;
                case "event":
                    ((Gizmox.WebGUI.Forms.Component)typeof(PhoneSysMainForm).GetField("sessionTimeOut", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).PerformEvent(words[1]);
                    break;
                default: Console.WriteLine("commands: type NAME TEXT, click NAME, choose NAME ITEM, list NAME, show, event TYPE, quit"); break;
            }
        }

        private static object Find(Control root, string name)
        {
            if (root.Name == name)
                return root;
            if (root is ToolBar && ((ToolBar)root).Buttons.Any(b => b.Name == name))
                return ((ToolBar)root).Buttons.First(b => b.Name == name);
            foreach (Control child in root.Controls)
            {
                object found = Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static void Show(Control ctrl, string indent)
        {
            if (!ctrl.Visible)
                return;
            Console.WriteLine(indent + ctrl.GetType().Name + " " + ctrl.Name + (ctrl.Text != string.Empty ? " \"" + ctrl.Text + "\"" : "") + (ctrl.Enabled ? "" : " (disabled)"));
            foreach (Control child in ctrl.Controls)
                Show(child, indent + "  ");
        }
    }
}
