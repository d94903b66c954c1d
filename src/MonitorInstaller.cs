using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;

// Note: the MonitorInstaller class below extends the Windows provided Installer class!
// For information about installers, see http://msdn.microsoft.com/library/en-us/dndotnet/html/instserviceinstall.asp

namespace SimpleServiceManager
{
    /// <summary>
    /// The service name, display name and description are taken from Configuration when this is
    /// constructed. Load must therefore have run, or "ANewService" is used.
    /// </summary>
    [RunInstaller(true)]
    public class MonitorInstaller : Installer
    {
        public MonitorInstaller()
        {
            ServiceProcessInstaller serviceProcessInstall = new ServiceProcessInstaller();
		    // Currently installing service to run as LOCAL_SYSTEM username
            serviceProcessInstall.Account = ServiceAccount.LocalSystem;
            IO.Info("Installing as a local system service");

            ServiceInstaller serviceInstall  = new ServiceInstaller();  
            serviceInstall.ServiceName       = Configuration.ServiceName;
            serviceInstall.StartType         = ServiceStartMode.Automatic;
            serviceInstall.DisplayName       = Configuration.ServiceName;
            serviceInstall.Description       = Configuration.ServiceDescription;
            
            Installers.Add(serviceProcessInstall);
            Installers.Add(serviceInstall); 


            // The service's key exists once the installers above have run
            AfterInstall += delegate
            {
                // Opened writable under HKLM, which needs administrator rights. The key is named
                // after the service.
                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\"+Configuration.ServiceName,true);
		      
                if (serviceKey != null)
                {
                    // If the key or its Type value is missing, the service is left unchanged.
                    if (serviceKey.GetValue("Type") != null)
    		        {
                        // Windows Service running "Interactive with Desktop" enabled
                        serviceKey.SetValue("Type", (int)(serviceKey.GetValue("Type")) | 0x100);
                    }
                }
            };
            
        }
    }
}
