/*
 * Drives the exe through a service's life on a registry kept under the test folder through
 * MONO_REGISTRY_PATH. The test installs the service, reads its status, is refused a second
 * install, starts the configured command, stops it and uninstalls.
 */
using System;
using System.IO;
using Xunit;

namespace SimpleServiceManager.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void InstallStatusUninstall()
        {
            Exe exe = new Exe("service_name=Installed\n");
            Assert.Contains("Installed Installed", exe.Run("/install").Item2);
            // Mono keeps each registry key as a values.xml file under lower-cased folder names, as
            // this path shows. This is the file for the installed service's key.
            String key = Path.Combine(exe.Dir, "registry/LocalMachine/system/currentcontrolset/services/installed/values.xml");
            Assert.Contains("\"Type\"\ntype=\"int\">272<", File.ReadAllText(key)); // 0x110: interactive
            Assert.Contains("Installed service is not running", exe.Run("/status").Item2);
            // Besides printing, /status writes status.txt with whether the service is installed
            // and whether it is running.
            Assert.Equal("installed=True\nrunning=False\n", File.ReadAllText(Path.Combine(exe.Dir, "status.txt")));

            Tuple<int, String> again = exe.Run("/install");
            Assert.Equal(255, again.Item1);
            Assert.Contains("FATAL ERROR: System.InvalidOperationException: The service Installed already exists", again.Item2);

            Assert.Contains("Uninstalled Installed", exe.Run("/uninstall").Item2);
            Assert.Contains("Installed service is not installed", exe.Run("/status").Item2);
            Assert.Equal("installed=False\nrunning=False\n", File.ReadAllText(Path.Combine(exe.Dir, "status.txt")));
        }

        [Fact]
        public void StartRunsTheCommandUntilStop()
        {
            Exe exe = new Exe("service_name=Runner\ncommand=/bin/sh\ncommand_args=-c \"echo $$; exec sleep 60\"\nlogfile=log.txt\n");
            Tuple<int, String> notInstalled = exe.Run("/start");
            Assert.Equal(255, notInstalled.Item1);
            Assert.Contains("FATAL ERROR: System.InvalidOperationException: The service Runner is not installed", notInstalled.Item2);

            // Both switches go in one run, installing first and then starting, which launches the
            // command from the service process.
            Assert.Contains("Started Runner", exe.Run("/install /start").Item2);
            String pid = exe.CommandPid();
            Assert.Contains("Runner service is running", exe.Run("/status").Item2);
            Assert.True(Directory.Exists("/proc/" + pid));
            // The command's process must already be gone by the time /stop /uninstall returns.
            Assert.Contains("Uninstalled Runner", exe.Run("/stop /uninstall").Item2);
            Assert.False(Directory.Exists("/proc/" + pid));
            Assert.Contains("Runner service is not installed", exe.Run("/status").Item2);
        }
    }
}
