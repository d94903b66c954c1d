/*
 * Holds the service settings as static state read from a key=value text file. Program sets
 * ConfigFile, then calls Load before anything reads the other properties; until then they keep the
 * defaults declared below. Load ends the process through IO.FatalError on a missing file or a bad
 * line. LogConfig echoes the values through IO, so the log file named in the file only takes
 * effect once Load has set it.
 */
using System;

using System.IO;

namespace SimpleServiceManager
{   
    public class Configuration
    {
        private static String fConfigFile = null;
        public static String ConfigFile
        {
            set{ Configuration.fConfigFile = value; }
            get { return Configuration.fConfigFile; }
        }

        private static String fServiceName              = "ANewService"; 
        /// <summary>
        /// Built once at type initialization from the default name, giving "ANewService
        /// description". A service_name read later by Load does not change it, so a file without
        /// service_description keeps this text.
        /// </summary>
        private static String fServiceDescription       = ServiceName+" description";   
        private static String fExternalCommand          = "";  
        private static String fExternalCommandArgs      = "";  
        private static String fExternalCommandPath      = "";  
        private static String fLogFile                  = "";   

        public static String ServiceName
        {
            get { return Configuration.fServiceName; }
        }
        public static String ServiceDescription
        {
            get { return Configuration.fServiceDescription; }
        }
        public static String ExternalCommand
        {
            get { return Configuration.fExternalCommand; }
        }
        public static String ExternalCommandArgs
        {
            get { return Configuration.fExternalCommandArgs; }
        }
        public static String ExternalCommandPath
        {
            get { return Configuration.fExternalCommandPath; }
        }
        public static String LogFile
        {
            get { return Configuration.fLogFile; }
        }

        public static void LogConfig()
        {
            IO.Info("ConfigFile          = " + ConfigFile);
            IO.Info("ServiceName         = " + ServiceName);
            IO.Info("ServiceDescription  = " + ServiceDescription);
            IO.Info("ExternalCommand     = " + ExternalCommand);
            IO.Info("ExternalCommandArgs = " + ExternalCommandArgs);
            IO.Info("ExternalCommandPath = " + ExternalCommandPath);
            IO.Info("LogFile             = " + LogFile);
        }

        /// <summary>
        /// Each line that is not blank and does not start with # is split at its first '='. The key
        /// is trimmed and lower-cased and the value trimmed, so "Command = java -jar a=b" sets
        /// ExternalCommand to "java -jar a=b". A key seen twice keeps its last value, and any
        /// unknown key stops the process.
        /// </summary>
        public static void Load()
        {     
            // FatalError exits the process, so the checks that follow only run with a non-empty
            // path.
            if (ConfigFile == null || ConfigFile.Length == 0)
            {
                IO.FatalError(ConfigFile + " file not defined.");
            }
            if (!File.Exists(ConfigFile))
            {
                IO.FatalError(ConfigFile + " file not found.");
            }

            // The whole file is read at once. A file that exists but cannot be read throws out of
            // Load, since only the checks above go through FatalError.
            String[] lines = File.ReadAllLines(ConfigFile);
            foreach (String line in lines)
            {                
                // Is this line a comment?
                if (line.Trim().IndexOf("#") == 0 || line.Trim().Length == 0)
                {             
                    // It is a comment so skip it
                    continue;
                }

                // It is assumed that the structure of each line is key=value
                // So locate the = sign
                int i = line.IndexOf("=");
                if (i == -1)
                {
                    IO.FatalError(ConfigFile+ " line incorrectly formatted: " + line);
                }

                String configItem = line.Substring(0, i);
                configItem = configItem.Trim().ToLower();

                String configItemValue = line.Substring(i + 1);
                configItemValue = configItemValue.Trim();

                // Now parse the config item
                if (configItem.Equals("service_name"))
                {
                    fServiceName = configItemValue;
                } else if (configItem.Equals("service_description"))
                {
                    fServiceDescription = configItemValue;
                }
                else if (configItem.Equals("command"))
                {
                    fExternalCommand = configItemValue;
                }
                else if (configItem.Equals("command_directory"))
                {
                    fExternalCommandPath = configItemValue;
                }
                else if (configItem.Equals("command_args"))
                {
                    fExternalCommandArgs = configItemValue;
                }
                else if (configItem.Equals("logfile"))
                {
                    fLogFile = configItemValue;
                }
                else
                {
                    // Keys are compared after lower-casing, so each name tested above must be
                    // written in lower case.
                    IO.FatalError(ConfigFile + " line invalid: " + line);
                }
            }
        }
        public static void Save()
        {
        }
    }
}
