using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SimpleServiceManager.Tests
{
    // The built SimpleServiceManager.exe in a folder of its own, with its own service.cfg and registry
    public class Exe
    {
        /// <summary>
        /// A folder named by a GUID keeps parallel tests from sharing config, log or registry.
        /// </summary>
        public readonly String Dir = Path.Combine(Path.GetTempPath(), "ssm-" + Guid.NewGuid().ToString("N"));

        public Exe(String config)
        {
            Directory.CreateDirectory(Dir);
            foreach (String file in new[] { "SimpleServiceManager.exe", "ServiceControlManager.dll", "libKernel32.so" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Dir, file));
            }
            File.WriteAllText(Path.Combine(Dir, "service.cfg"), config);
        }

        public String Log
        {
            get { return Path.Combine(Dir, "log.txt"); }
        }

        public Process Start(String args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "SimpleServiceManager.exe " + args);
            info.WorkingDirectory = Dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // MONO_REGISTRY_PATH points Mono's file-backed registry into this folder, so installed
            // services stay private to this Exe.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            return Process.Start(info);
        }

        // Runs the exe to its end: its exit code, then what it printed
        public Tuple<int, String> Run(String args)
        {
            using (Process process = Start(args))
            {
                // Output is read to its end before WaitForExit, so the child never blocks on a
                // full stdout pipe; stderr text comes after all of stdout.
                String output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output);
            }
        }

        // Waits for the logfile's first line from the command, which prints its process id
        public String CommandPid()
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, then reads the log anyway.
            for (int i = 0; i < 100 && !(File.Exists(Log) && File.ReadAllText(Log).Contains("SYS_CMD: ")); i++)
            {
                Thread.Sleep(100);
            }
            String log = File.ReadAllText(Log);
            // 9 is the length of "SYS_CMD: "; the result is the rest of that first line, the pid
            // the shell echoed.
            return log.Substring(log.IndexOf("SYS_CMD: ") + 9).Split('\n')[0];
        }
    }
}
