// Stand-in for the Windows service control manager (System.ServiceProcess), which Mono leaves
// unimplemented on Linux. Its service database is the registry key that Windows uses,
// HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\<name>, kept by Mono in files.
// A started service is "mono <ImagePath>" in a session of its own; SIGTERM stops it.
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace System.ServiceProcess
{
    public enum ServiceAccount { LocalService, LocalSystem }

    public enum ServiceStartMode { Automatic = 2 }

    public enum ServiceControllerStatus { Stopped, Running }

    // The account is not used: the stand-in runs services as the user who starts them
    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
    }

    public class ServiceInstaller : Installer
    {
        bool installed;

        public String ServiceName { get; set; }
        public String DisplayName { get; set; } = "";
        public String Description { get; set; } = "";
        public ServiceStartMode StartType { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(ServiceController.KeyPath + ServiceName))
            {
                if (existing != null)
                {
                    throw new InvalidOperationException("The service " + ServiceName + " already exists");
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceController.KeyPath + ServiceName))
            {
                key.SetValue("DisplayName", DisplayName);
                key.SetValue("Description", Description);
                key.SetValue("Start", (int)StartType);
                key.SetValue("Type", 0x10);
                key.SetValue("ImagePath", Context.Parameters["assemblypath"]);
            }
            installed = true;
        }

        public override void Uninstall(IDictionary savedState)
        {
            Registry.LocalMachine.DeleteSubKeyTree(ServiceController.KeyPath + ServiceName);
        }

        public override void Rollback(IDictionary savedState)
        {
            if (installed)
            {
                Uninstall(savedState);
            }
        }
    }

    public class ServiceController
    {
        internal const String KeyPath = "SYSTEM\\CurrentControlSet\\Services\\";
        String serviceName;

        public ServiceController(String name)
        {
            serviceName = name;
        }

        // Only this machine, "."
        public String MachineName { get; set; }

        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = Open(serviceName, false))
                {
                    return ProcessId(key) > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                }
            }
        }

        /// <summary>
        /// This stub starts the service itself: it launches the image with mono in a new session
        /// and stores its process id in the key. The real method asks the service control manager
        /// to start the service.
        /// </summary>
        public void Start(string[] args)
        {
            using (RegistryKey key = Open(serviceName, true))
            {
                if (ProcessId(key) > 0)
                {
                    throw new InvalidOperationException("The service " + serviceName + " is already running");
                }
                key.SetValue("StartArguments", args, RegistryValueKind.MultiString);
                key.Flush();
                ProcessStartInfo info = new ProcessStartInfo("sh",
                    "-c 'exec setsid mono \"$0\" </dev/null >/dev/null 2>&1' \"" + key.GetValue("ImagePath") + "\"");
                info.UseShellExecute = false;
                key.SetValue("ProcessId", Process.Start(info).Id);
            }
        }

        public void Stop()
        {
            using (RegistryKey key = Open(serviceName, false))
            {
                int pid = ProcessId(key);
                if (pid == 0)
                {
                    throw new InvalidOperationException("The service " + serviceName + " is not running");
                }
                Syscall.kill(pid, Signum.SIGTERM);
                // The real ServiceController.Stop sends the stop request and returns without
                // waiting. This stub polls every 100 ms until the process is gone, with no time
                // limit.
                while (Syscall.kill(pid, 0) == 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        internal static RegistryKey Open(String name, bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath + name, writable);
            if (key == null)
            {
                throw new InvalidOperationException("The service " + name + " is not installed");
            }
            return key;
        }

        // The id of the service's process while it runs, else 0
        static int ProcessId(RegistryKey key)
        {
            int pid = (int)key.GetValue("ProcessId", 0);
            return pid > 0 && Syscall.kill(pid, 0) == 0 ? pid : 0;
        }
    }

    public class ServiceBase
    {
        public String ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        // Runs the services until the manager's SIGTERM
        public static void Run(ServiceBase[] services)
        {
            UnixSignal terminate = new UnixSignal(Signum.SIGTERM);
            foreach (ServiceBase service in services)
            {
                using (RegistryKey key = ServiceController.Open(service.ServiceName, false))
                {
                    // The arguments are the ones Start stored in the service's key, not ones
                    // handed over by the service control manager as on Windows. If none were
                    // stored, the service gets an empty array.
                    service.OnStart((string[])key.GetValue("StartArguments", new string[0]));
                }
            }
            terminate.WaitOne();
            foreach (ServiceBase service in services)
            {
                service.OnStop();
            }
        }
    }
}
