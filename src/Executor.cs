/*
 * Runs the configured external command on a worker thread and relays its console output to the
 * log. start launches runExternalCommand on a new thread, stopping any earlier run first. stop
 * kills the child process if it is still alive and then polls until that thread ends. The process
 * object lives in a field shared by the worker thread and the caller of stop.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace SimpleServiceManager
{
    public class Executor
    {      
        Thread thread;
        Process externalCmdProcess;

        public Executor()
        {
        }

        public void start()
        {
            IO.Info("start called");
            if (thread != null)
            {
                stop();
            }
            // The thread is a foreground thread, so it keeps the process alive after Main returns,
            // until the command exits or stop runs.
            thread = new Thread(runExternalCommand);
            thread.Start();
        }

        public void stop()
        {
            IO.Info("Stopping " + Configuration.ServiceName);

            if (thread != null)
            {                
                if (externalCmdProcess != null)
                {
                    if (externalCmdProcess.HasExited == false)
                    {
                        externalCmdProcess.Kill();
                    }
                    externalCmdProcess = null;
                }
                
                // Killing the child lets WaitForExit return in the worker, and this loop checks
                // every 100 ms until the worker has finished.
                while (thread.IsAlive)
                {
                    Thread.Sleep(100);
                }
                thread = null;
            }
            IO.Info(Configuration.ServiceName + " is now stopped");
        }

        public void dispose()
        {
            IO.Info("Cleaning up " + Configuration.ServiceName);
        }

        protected void runExternalCommand()
        {
            try
            {
                externalCmdProcess = new Process();
                externalCmdProcess.EnableRaisingEvents = true;
                externalCmdProcess.StartInfo.FileName = Configuration.ExternalCommand;
                externalCmdProcess.StartInfo.Arguments = Configuration.ExternalCommandArgs;
                externalCmdProcess.StartInfo.WorkingDirectory = Configuration.ExternalCommandPath;
                externalCmdProcess.StartInfo.Verb = "runas";
                externalCmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                externalCmdProcess.StartInfo.UseShellExecute = false;
                externalCmdProcess.StartInfo.CreateNoWindow = true;
                externalCmdProcess.StartInfo.RedirectStandardOutput = true;
                externalCmdProcess.StartInfo.RedirectStandardError = true;
                externalCmdProcess.OutputDataReceived += new DataReceivedEventHandler(ConsoleOutputHandler);
                externalCmdProcess.ErrorDataReceived += new DataReceivedEventHandler(ConsoleOutputHandler);
               
                IO.Info("*** Run system command: " + Configuration.ExternalCommand + " " + Configuration.ExternalCommandArgs + " ***");
                externalCmdProcess.Start();
                // Asynchronous reads can only begin after Start. Each line from stdout and stderr
                // then arrives on ConsoleOutputHandler.
                externalCmdProcess.BeginOutputReadLine();
                externalCmdProcess.BeginErrorReadLine();
             
                IO.Info("System command started.");
                externalCmdProcess.WaitForExit();

                // stop sets the field to null after killing the child, and in that case the exit
                // code is not logged.
                if(externalCmdProcess != null)
                {
                    int exitCode = externalCmdProcess.ExitCode;
                    IO.Info("System command exited (Exit code="+exitCode+")");
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // A Win32Exception, such as when the command cannot be found, is logged and ends
                // the worker thread; other exception types are not caught here.
                IO.Info(ex.ToString());
            }          
        }

        private void ConsoleOutputHandler(object sendingProcess, DataReceivedEventArgs recieved)
        {
            // Data is null once a stream closes, and empty lines are dropped too.
            if (!(recieved == null || String.IsNullOrEmpty(recieved.Data)))
            {
                IO.Info("SYS_CMD: " + recieved.Data);
            }
        }
    }
}
