using System.Diagnostics;

namespace BrilaLix.renviNo.Common
{
    /// <summary>
    /// Removes services through Windows' service tool; a tool that can't be started throws.
    /// </summary>
    public class BrilalixServices
    {
        string[] serviceNames;

        /// <summary>
        /// Null means the product's own services.
        /// </summary>
        public BrilalixServices(string[] serviceNames)
        {
            this.serviceNames = serviceNames ?? Strings.ServiceNames;
        }

        /// <summary>
        /// A service that isn't there (the tool's error 1060) is logged and passed over.
        /// </summary>
        public void UninstallBrilalixServices()
        {
            foreach (string serviceName in serviceNames)
            {
                if (RunServiceTool("stop " + serviceName).Contains("1060"))
                {
                    Logger.Info("Service {0} is not installed", serviceName);
                    continue;
                }
                RunServiceTool("delete " + serviceName);
            }
        }

        private static string RunServiceTool(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("sc.exe", arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Logger.Info("sc.exe {0} exited with {1}: {2}", arguments, p.ExitCode, output.Trim());
                return output;
            }
        }
    }
}
