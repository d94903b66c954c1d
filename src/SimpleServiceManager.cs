using System;
using System.ServiceProcess;

namespace SimpleServiceManager
{
    // The Windows service: runs the configured command while the service runs
    public class SimpleServiceManager : ServiceBase
    {
        Executor executor;

        public SimpleServiceManager()
        {
            ServiceName = Configuration.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            // Each argument is an environment variable of the caller of /start, "NAME = VALUE"
            foreach (String arg in args)
            {
                int i = arg.IndexOf(" = ");
                // i > 0 skips arguments without " = " and those starting with it, so a variable
                // name is never empty.
                if (i > 0)
                {
                    // The value is everything after the three-character separator, e.g. "A = b =
                    // c" sets A to "b = c".
                    Environment.SetEnvironmentVariable(arg.Substring(0, i), arg.Substring(i + 3));
                }
            }
            executor = new Executor();
            executor.start();
        }

        protected override void OnStop()
        {
            // Relies on OnStart having created executor.
            executor.stop();
            executor.dispose();
        }
    }
}
