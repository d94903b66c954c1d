// Stand-in for System.Configuration.Install, which Windows provides and Mono leaves empty on Linux.
// Only what SimpleServiceManager calls: installers run their children with the same context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Configuration.Install
{
    public class InstallContext
    {
        /// <summary>
        /// This stub ignores logFilePath, while the real InstallContext writes its install log to
        /// that file when one is given.
        /// </summary>
        public InstallContext(String logFilePath, String[] commandLine)
        {
            Parameters = new StringDictionary();
            foreach (String arg in commandLine)
            {
                int i = arg.IndexOf('=');
                if (arg.StartsWith("/") && i > 0)
                {
                    Parameters[arg.Substring(1, i - 1)] = arg.Substring(i + 1);
                }
            }
        }

        public StringDictionary Parameters { get; private set; }
    }

    public class Installer
    {
        public InstallContext Context { get; set; }
        public List<Installer> Installers { get; } = new List<Installer>();

        // Raised once this installer and its children have installed
        public event EventHandler AfterInstall;

        public virtual void Install(IDictionary stateSaver)
        {
            foreach (Installer installer in Installers)
            {
                installer.Context = Context;
                installer.Install(stateSaver);
            }
            if (AfterInstall != null)
            {
                AfterInstall(this, EventArgs.Empty);
            }
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            foreach (Installer installer in Installers)
            {
                installer.Context = Context;
                installer.Uninstall(savedState);
            }
        }

        public virtual void Rollback(IDictionary savedState)
        {
            foreach (Installer installer in Installers)
            {
                installer.Rollback(savedState);
            }
        }
    }

    // Undoes what its installers installed when one of them fails
    public class TransactedInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);
            }
            catch
            {
                Rollback(stateSaver);
                throw;
            }
        }
    }
}
