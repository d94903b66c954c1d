/*
 * Command-line entry point that either runs as a Windows service or acts on the service named in
 * service.cfg. Main points Configuration at service.cfg beside the executable, handles /help
 * before loading it, then loads and logs the settings. With no arguments it hands control to the
 * service control manager; otherwise each argument is acted on in order, so /install /start
 * installs and then starts. /run instead starts an Executor in this console and registers a Ctrl
 * handler that stops it.
 */
using System;
using System.Collections.Generic;          
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Collections;

using System.Threading;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace SimpleServiceManager
{
    static class Program
    {       
        /// <summary>
        /// Native Windows call that adds or removes a routine the console invokes on Ctrl+C,
        /// Ctrl+Break, window close, logoff or shutdown.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutineDelegate Handler, bool Add);
  
        public delegate bool HandlerRoutineDelegate(CtrlTypes CtrlType);
    
        /// <summary>
        /// Values follow the Windows console control codes, which skip 3 and 4. Hence the explicit
        /// 5, with CTRL_SHUTDOWN_EVENT following as 6.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        /// <summary>
        /// Logged in the startup banner after the settings.
        /// </summary>
        static double VERSION = 1.4;
        static String Username = Environment.MachineName + "\\" + Environment.UserName;
        /// <summary>
        /// Kept in a static field so the delegate passed to native code stays reachable and is not
        /// collected while the handler is registered.
        /// </summary>
        static  HandlerRoutineDelegate handlerRoutineRef = new HandlerRoutineDelegate(ConsoleCtrlCheck);

        /// <summary>
        /// Set only by /run and cleared by ConsoleCtrlCheck.
        /// </summary>
        static Executor executor;

        static void Main(string[] args)
        {
           
            String fullpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String path     = Path.GetDirectoryName(fullpath);
            // The installers read /assemblypath to register this executable as the service's
            // program.
            String assemblyArg = String.Format("/assemblypath={0}",fullpath);
        
            Configuration.ConfigFile = Path.Combine(path, "service.cfg");
            
            String[] parameters = { assemblyArg };
 
            // Shared by /install and /uninstall so both installers see the same assembly path.
            InstallContext installContext = new InstallContext("", parameters);

            // Help is checked before Load so it works even when service.cfg is missing or invalid.
            foreach (String arg in args)
            {
                if (arg.Equals("/help") || arg.Equals("/h") || arg.Equals("/?"))
                {
                    Usage();
                    Environment.Exit(0);
                }
            }

            Configuration.Load();
            Configuration.LogConfig();
           
            IO.Info("--- SimpleServiceManager Version " + VERSION + " ---");
            
            // No arguments means the service control manager started the process. ServiceBase.Run
            // blocks until the service stops, then the process exits.
            if (args.Length == 0)
            {
                // Called from the Service Control Manager
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new SimpleServiceManager() };
                ServiceBase.Run(ServicesToRun);
                Environment.Exit(0);
            }

            // Extract the actions we wish to perform from the command line            
            foreach (String arg in args)
            {
                if (arg.Equals("/install"))
                {
                    // Install the service   
                    TransactedInstaller ti          = new TransactedInstaller();
                    // MonitorInstaller sets up a LocalSystem, automatic-start service from the
                    // configured name and description. After installing, it adds a flag to the
                    // service's registry Type value.
                    MonitorInstaller monitorInstall = new MonitorInstaller();
                    ti.Installers.Add(monitorInstall);
                    ti.Context = installContext;
                    
                    IO.Info("*** Installing "+Configuration.ServiceName+"***");
                   
                    try
                    {
                        // The TransactedInstaller rolls back the install if any of its installers
                        // fails. The empty Hashtable receives the saved state.
                        ti.Install(new Hashtable());
                       
                        IO.Info("Installed " + Configuration.ServiceName);
                    }
                    catch (Exception ex)
                    {
                        // Install failures, including rolled-back ones, are logged with their full
                        // stack trace before the process exits.
                        IO.FatalError(ex.ToString());
                    }
		            
                }
                else if (arg.Equals("/uninstall"))
                {
                    // Uninstall the service
                    TransactedInstaller   ti        = new TransactedInstaller();
                    // A fresh MonitorInstaller is built so removal targets the service name read
                    // from service.cfg.
                    MonitorInstaller monitorInstall = new MonitorInstaller();
                    ti.Installers.Add(monitorInstall);
                    ti.Context = installContext;                   
                    IO.Info("*** Uninstalling "+Configuration.ServiceName+" ***");       
                            
                    try {
                       ti.Uninstall(null);        
                       IO.Info("Uninstalled "+Configuration.ServiceName);
                    } catch (Exception ex)
                    {
                       IO.FatalError(ex.ToString());
                    } 
                }
                else if (arg.Equals("/start"))
                {
                    // Start the service
                    IO.Info("*** Starting " + Configuration.ServiceName + " ***");
		    		  
                    // Every environment variable of this process is passed to the service as a
                    // "NAME = value" start argument; a variable TEMP with value X gives "TEMP =
                    // X". The array is sized from the key count, so with no variables it stays
                    // empty.
                    IDictionary evns         = System.Environment.GetEnvironmentVariables();
                    string[] envvar          = new string[evns.Keys.Count];
                    int i                    = 0; 

                    if(envvar.Length > 0)
                    {
                        foreach( DictionaryEntry s in evns)
                        {      
                          envvar[i] = s.Key.ToString()+" = "+ s.Value.ToString();                       
                          i++;
                        }
                    }
                    
                    try
                    {
                        ServiceController serviceController = new System.ServiceProcess.ServiceController(Configuration.ServiceName);
                        // "." is the local machine.
                        serviceController.MachineName = ".";
                        serviceController.Start(envvar);                        
                        IO.Info("Started "+Configuration.ServiceName);
                    }
                    catch (Exception ex)
                    {
                       IO.FatalError(ex.ToString());
                    }
		            
                }
                else if (arg.Equals("/stop"))
                {
                    // Stop the service
                    IO.Info("*** Stopping " + Configuration.ServiceName + " ***");	
                    args[0] = Configuration.ConfigFile;

                    try
                    {
                        ServiceController serviceController = new System.ServiceProcess.ServiceController(Configuration.ServiceName);
                        serviceController.MachineName = ".";
                        serviceController.Stop();                        
                        IO.Info("Stopped " + Configuration.ServiceName);
                    }
                    catch (Exception ex)
                    {
                        IO.FatalError(ex.ToString());
                    }
                }
                else if (arg.Equals("/status"))
                {
                    // Get the status of the service.                 
                    bool installed = false;
                    bool running   = false; 
                    IO.Info("*** Getting " + Configuration.ServiceName + " service status ***");

                    // Reading Status throws when no service has this name. Any exception there
                    // counts as not installed, so status.txt then gets installed=False and
                    // running=False.
                    ServiceController serviceController = new System.ServiceProcess.ServiceController(Configuration.ServiceName);    
                    try 
                    {
                        // Any state other than Running, such as StartPending or Stopped, is
                        // reported as not running.
                        if (serviceController.Status == ServiceControllerStatus.Running)
                        {
                            IO.Info(Configuration.ServiceName + " service is running");
                            running = true;
                        }
                        else 
                        {
                            IO.Info(Configuration.ServiceName + " service is not running");
                        }
                        IO.Info(Configuration.ServiceName + " service is installed");
                        installed = true;

                    }   
                    catch (Exception)
                    {
                        IO.Info(Configuration.ServiceName + " service is not installed");
                    }
                    // Written whether or not the service exists, so callers can read the result
                    // from status.txt.
                    IO.saveServiceStatus(installed,running);
                }
                else if (arg.Equals("/run"))
                {
                    // Run the command as an external program
                    SetConsoleCtrlHandler(handlerRoutineRef, true);
                    // The handler is registered first so a Ctrl+C or window close stops the child.
                    // Main then returns while the executor's foreground thread keeps the process
                    // running.
                    executor = new Executor();
                    executor.start();
                }
            }
        }

        /// <summary>
        /// Stops the child and waits for its thread. It then returns true so the event counts as
        /// handled and later handlers are not called.
        /// </summary>
        static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            if (executor != null)
            {
                executor.stop();
                executor.dispose();
                executor = null;
            }       
            return true;       
        }
        /// <summary>
        /// Shows the credentials form for Username and returns {Username, password}. Cancelling or
        /// entering an empty password shows a message and ends the process.
        /// </summary>
        static String [] GetValidCredentials()
        {
            CredentialsForm cf = new CredentialsForm(Username);

            // Show the dialog box and loop until the right password is entered or the user presses Cancel
            if (cf.ShowDialog() == DialogResult.OK)
            {
                if (cf.Password.Length < 1)
                {
                    MessageBox.Show("You must enter a password to run the Windows service. The service will not be installed",  "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    IO.FatalError("The user selected the cancel button when entering a password. Therefore the " + Configuration.ServiceName + " service was not installed.");
                }
            }
            else
            {
                MessageBox.Show("You must enter a password to run the Windows service. The service will not be installed", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                IO.FatalError("The user selected the cancel button when entering a password. Therefore the " + Configuration.ServiceName + " service was not installed.");
            } 
            String[] usernameAndPassword = {Username,cf.Password};
            return usernameAndPassword;
        }
        /// <summary>
        /// Prints the help text for /help, /h and /?, and Main exits right after.
        /// </summary>
        public static void Usage()
        {
            Console.WriteLine
("SimpleServiceManager is responsible for\r\n" +
" \r\n" +
"   - Installing a windows service \r\n" +
"   - Uninstalling a windows service\r\n" +
"   - Starting a windows service\r\n" +
"   - Stopping a windows service\r\n" +
"   - Obtaining the status of a windows service\r\n" +
"  \r\n" +
"  It's aim is to be simple to use, rather than fully featured.\r\n" +
"  \r\n" +
"  The configuration file, service.cfg must be present in the same \r\n" +
"  path as the SimpleServiceManager.exe. The config file is a text \r\n" +
"  file and must contain the following four parameters.\r\n" +
"  \r\n" +
"   service_name        = The name of the service.\r\n"+
"   service_description = The description of the service.\r\n"+
"   command             = The program that you wish to run, E.G java.\r\n" +
"                         If a batch file this should be the full path of the file.\r\n" +
"   command_directory   = The optional working directory for the command.\r\n" +
"   command_args        = The argument string to pass to the above command.\r\n" +
"\r\n" +
"   logfile              = The optional name of a logfile to use.\r\n" +
"                          The logfile will contain messages sent to stdout and \r\n" +
"                          stderr by the command. It main use is for debugging\r\n" +
"                          services.\r\n" +
"                          \r\n" +
"  An example service.cfg \r\n" +
"  --------------------------------------------------------------------------------\r\n" +
"  service_name=aprogram\r\n" +
"  service_description=What aprogram does\r\n" +
"  command=c:\\Program Files\\aprogram_dir\\aprogram.exe\r\n" +
"  command_directory=c:\\Program Files\\aprogram_dir\r\n" +
"  command_args=--host 192.168.1.1\r\n" +
"  logfile=c:\\temp\\log.txt\r\n"+
"  --------------------------------------------------------------------------------  \r\n"+
"  \r\n" +
"  The SimpleServiceManager.exe accepts a single argument, except for /install, when\r\n"+
"  and optional extra argument may be provided.\r\n" +
"  \r\n" +
"  The actions that may be performed are\r\n" +
"   /install                Install the service as a local system service.\r\n" +
"   /uninstall              Uninstall service a currently installed service.\r\n" +
"   /start                  Start a previously installed service.\r\n" +
"   /stop                   Stop a previously started service.\r\n" +
"   /status                 Get the status of a windows service. \r\n"+
"						   This creates a status.txt file.\r\n"+
"						   installed=yes/no\r\n"+
"						   running=yes/no\r\n" +
"   /run                    Run an external program directly (not as a service) as \r\n" +
"                           administrator. This is not a really a service installation\r\n" +
"                           feature but it can be useful to run external programs with\r\n" +
"                           administrator privalages.\r\n" +
"   /help                   Show this help text.\r\n" +
"  \r\n" +
"  You may use /install and /start or /stop and /uninstall on the same command line.");
        }
     }
}
