/*
 * Registers the service with the Windows installer tools: it runs under the LocalSystem account,
 * starts automatically, and is named "3cx Hotel Module Release".
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace WindowsService
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsServiceInstaller"/> class
        /// </summary>
        public WindowsServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //set the privileges
            processInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials, so the user name and password stay null.
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.DisplayName = "3cx Hotel Module Release";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            serviceInstaller.ServiceName = "3cx Hotel Module Release";

            // Both installers are required: one sets the process account, the other creates the
            // service entry.
            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);
        }
    }
}
