/*
 * Runs the built exe in a folder of its own with a given config. The tests check /help, how
 * service.cfg is parsed, and that config errors end the exe with exit code 255 and a FATAL ERROR
 * message.
 */
using System;
using System.IO;
using Xunit;

namespace SimpleServiceManager.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void HelpPrintsTheUsage()
        {
            Tuple<int, String> result = new Exe("").Run("/help");
            Assert.Equal(0, result.Item1);
            Assert.Contains("/install                Install the service", result.Item2);
        }

        [Fact]
        public void ReadsTheConfigFile()
        {
            // Checks that comment and blank lines are skipped, that keys match whatever their
            // case, and that spaces around names and values are trimmed.
            Exe exe = new Exe("# a comment\n\n  SERVICE_NAME =  Reader  \nCommand_Args= -x 1\n");
            String output = exe.Run("/status").Item2;
            Assert.Contains("ServiceName         = Reader\n", output);
            Assert.Contains("ExternalCommandArgs = -x 1\n", output);
        }

        [Theory]
        [InlineData(null, "service.cfg file not found.")]
        [InlineData("service_name\n", "line incorrectly formatted: service_name")]
        [InlineData("colour=red\n", "line invalid: colour=red")]
        public void ConfigErrorsAreFatal(String config, String message)
        {
            // A null config stands for a missing file: the folder is set up with an empty config,
            // and that file is then deleted.
            Exe exe = new Exe(config ?? "");
            if (config == null)
            {
                File.Delete(Path.Combine(exe.Dir, "service.cfg"));
            }
            Tuple<int, String> result = exe.Run("/status");
            Assert.Equal(255, result.Item1);
            Assert.Contains("FATAL ERROR: ", result.Item2);
            Assert.Contains(message, result.Item2);
        }
    }
}
