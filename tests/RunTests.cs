/*
 * Runs the exe with /run against small shell commands. The tests check that each output line is
 * printed with the SYS_CMD prefix, that SIGINT ends the command too, and that a missing command is
 * logged rather than crashing the exe.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SimpleServiceManager.Tests
{
    public class RunTests
    {
        [Fact]
        public void RunLogsTheCommandsOutputAndExitCode()
        {
            Tuple<int, String> result = new Exe("command=/bin/sh\ncommand_args=-c \"echo one; echo two; exit 3\"\n").Run("/run");
            Assert.Equal(0, result.Item1);
            Assert.Contains("SYS_CMD: one\n", result.Item2);
            Assert.Contains("SYS_CMD: two\n", result.Item2);
            Assert.Contains("System command exited (Exit code=3)", result.Item2);
        }

        [Fact]
        public void CtrlCStopsTheCommand()
        {
            // The shell prints its own process id first, so CommandPid can read it from log.txt;
            // it then loops until it is killed.
            Exe exe = new Exe("command=/bin/sh\ncommand_args=-c \"echo $$; while true; do sleep 1; done\"\nlogfile=log.txt\n");
            using (Process program = exe.Start("/run"))
            {
                String pid = exe.CommandPid();
                // Sends SIGINT, as Ctrl+C would, to the exe alone. The exe must then exit within
                // ten seconds, and the command's /proc entry must be gone.
                Process.Start("kill", "-INT " + program.Id).WaitForExit();
                Assert.True(program.WaitForExit(10000));
                Assert.False(Directory.Exists("/proc/" + pid));
            }
        }

        [Fact]
        public void RunOfAMissingCommandLogsTheError()
        {
            Tuple<int, String> result = new Exe("command=/no/such/command\n").Run("/run");
            Assert.Equal(0, result.Item1);
            Assert.Contains("Win32Exception", result.Item2);
            Assert.DoesNotContain("Unhandled", result.Item2);
        }
    }
}
