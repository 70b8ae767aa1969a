using Microsoft.Win32;

namespace BrilaLix.renviNo.Common
{
    /// <summary>
    /// The product's values under HKLM\Software\BrilaLix, read once when Instance is first used,
    /// so they are still known after the key is deleted; null when absent.
    /// </summary>
    public class RegistryManager
    {
        public static readonly RegistryManager Instance = new RegistryManager();

        public string InstallDir { get; private set; }
        public string DataDir { get; private set; }
        public string GMInstallDir { get; private set; }
        public string UserGuid { get; private set; }

        private RegistryManager()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Strings.RegistryPath))
            {
                if (key != null)
                {
                    InstallDir = key.GetValue("InstallDir") as string;
                    DataDir = key.GetValue("DataDir") as string;
                    GMInstallDir = key.GetValue("GMInstallDir") as string;
                    UserGuid = key.GetValue("UserGuid") as string;
                }
            }
        }
    }
}
