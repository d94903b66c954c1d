/*
 * Installer that tools scanning the assembly find through RunInstaller(true). It registers the
 * configured service name to run under the LocalService account.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;

// Note: the ProjectInstaller class below extends the Windows provided Installer class!
// For information about installers, see http://msdn.microsoft.com/library/en-us/dndotnet/html/instserviceinstall.asp

namespace SimpleServiceManager
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        System.ServiceProcess.ServiceInstaller serviceInstaller; 

        public ProjectInstaller()
        {
            serviceProcessInstaller =new System.ServiceProcess.ServiceProcessInstaller();
            serviceInstaller= new System.ServiceProcess.ServiceInstaller();

            // This differs from MonitorInstaller, which Program's /install uses and which chooses
            // LocalSystem.
            serviceProcessInstaller.Account = ServiceAccount.LocalService;
            serviceInstaller.ServiceName = Configuration.ServiceName;
            this.Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
