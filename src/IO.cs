/*
 * Static logging used by the other classes. Each message is prefixed with its level, written to
 * the console when StdOutEnabled is true, and appended to Configuration.LogFile when one is set.
 * FatalError logs the message and then ends the process with exit code -1.
 */
using System;
using System.IO;

namespace SimpleServiceManager
{   
    public class IO
    {
        private static bool fStdOutEnabled = true;
        private static String STATUS_FILENAME = "status.txt";
   
        public static void Error(String message)
        {
            LogMessage("ERROR: " + message);
        }

        public static void Info(String message)
        {
            LogMessage("INFO:  " + message);
        }

        public static void FatalError(String message)
        {
            LogMessage("FATAL ERROR: " + message);
            Environment.Exit(-1);
        }
  
        public static Boolean StdOutEnabled
        {
            set{IO.fStdOutEnabled = value; }
            get { return fStdOutEnabled; }
        }

        private static void LogMessage(String message)
        {
            if (message == null || message.Length == 0)
            {                
                return;
            }
            if (StdOutEnabled)
            {
                Console.WriteLine(message);
            }
            LogToFile(message);
        }

        /// <summary>
        /// The file is opened and closed for each message. Before Configuration.Load sets a log
        /// file, messages reach only the console, and IOExceptions while writing are ignored.
        /// </summary>
        private static void LogToFile(String message)
        {
            if (Configuration.LogFile != null && Configuration.LogFile.Length > 0)
            {
                try
                {
                    StreamWriter sw = File.AppendText(Configuration.LogFile);
                    sw.WriteLine(message);
                    sw.Close();
                }
                catch (IOException) { }
            }
        }

        public static void saveServiceStatus(bool installed, bool running)
        {        
            try 
            {
                 // The path is relative, so status.txt lands in the current working directory and
                 // is overwritten on each call. The flags are written by bool's ToString as True
                 // or False.
                 StreamWriter sw = new StreamWriter(STATUS_FILENAME);
                 sw.WriteLine("installed="+installed);
                 sw.WriteLine("running="+running);
                 sw.Close();   
            }
            catch(IOException) 
            {
                 Error("Failed to create "+STATUS_FILENAME);
            }
        }
 
    }
}
