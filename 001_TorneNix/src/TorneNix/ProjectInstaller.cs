/*
 * Registers the program as a Windows service at install time, running as LocalSystem and starting
 * automatically with the system.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TorneNix
{
    /// <summary>
    /// Installs the "TorneNix" service (Bradalio_CatSvr.exe -install) to run as LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // This must equal the ServiceName set in Service1, which is also TorneNix.
            serviceInstaller.ServiceName = "TorneNix";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // Both installers are needed: the process installer sets the account, and the service
            // installer sets the name and start mode.
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
