using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using BrilaLix.renviNo.Common;
using Microsoft.Win32;

namespace BrilaLix.renviNo.InstallerUtils
{
    public static class InstallerUtils
    {
        /// <summary>
        /// In milliseconds. A process still alive after 10 s is left, and the loop moves on.
        /// </summary>
        const int PROC_KILL_TIMEOUT = 10000;
        /// <summary>
        /// The only message that AddMessagingSupport lets through.
        /// </summary>
        const uint UNINSTALL_COMPLETED_MESSAGE = 1033;
        /// <summary>
        /// Adds the message to the process-wide filter, so lower-integrity processes can send it to
        /// this process's windows.
        /// </summary>
        const uint MSGFLT_ADD = 1;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ChangeWindowMessageFilter(uint msg, uint dwFlag);

        /// <summary>
        /// OEM name to its parent window's class (index 0) and title (index 1).
        /// </summary>
        public static Dictionary<string, string[]> sOemWindowMapper = new Dictionary<string, string[]>
        {
            { "tc_dt", new string[] { "TcDtMainWindowClass", "TC Desktop" } }
        };

        /// <summary>
        /// In the temp folder, since the data folder is removed.
        /// </summary>
        public static string GetUnInstallerLogPath()
        {
            return Path.Combine(Path.GetTempPath(), "BrilaLixUninstaller.log");
        }

        public static void QuitBrilalixHard()
        {
            foreach (string processName in Strings.ProcessNames)
            {
                // Every running instance of each name is killed, not just the first.
                foreach (Process p in Process.GetProcessesByName(processName))
                {
                    Logger.Info("Killing {0} ({1})", processName, p.Id);
                    p.Kill();
                    // Kill only requests termination. The wait lets the process end before the
                    // next step.
                    p.WaitForExit(PROC_KILL_TIMEOUT);
                }
            }
        }

        public static void AddMessagingSupport()
        {
            // This function exists only from Windows Vista onwards. The result is only logged, so
            // a false return does not stop the uninstall.
            bool added = ChangeWindowMessageFilter(UNINSTALL_COMPLETED_MESSAGE, MSGFLT_ADD);
            Logger.Info("ChangeWindowMessageFilter({0}) returned {1}", UNINSTALL_COMPLETED_MESSAGE, added);
        }

        public static void DeleteStartLauncherShortcut(string name)
        {
            // Both the user's desktop and the all-users desktop are tried. A missing shortcut is
            // passed over.
            DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk"));
            DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), name + ".lnk"));
        }

        public static void DeleteStartMenuShortcut(string name)
        {
            // Only the shortcut is deleted. The product folder in the Start menu remains.
            DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
                                    Strings.ProductFolderName, name + ".lnk"));
        }

        public static void CleanUpLocalAppData()
        {
            DeleteFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                      Strings.ProductFolderName));
        }

        public static void DeleteLibrary()
        {
            DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                    Strings.LibraryShortcutName));
        }

        public static void DeleteBrilalixRegistry()
        {
            Logger.Info("Deleting registry {0}", Strings.RegistryPath);
            // Passing false means a key that is already gone is not an error. Deleting under HKLM
            // needs administrator rights.
            Registry.LocalMachine.DeleteSubKeyTree(Strings.RegistryPath, false);
            Registry.CurrentUser.DeleteSubKeyTree(Strings.RegistryPath, false);
        }

        public static void DeleteControlPanelRegistry()
        {
            Logger.Info("Deleting control panel entry {0}", Strings.ProductName);
            Registry.LocalMachine.DeleteSubKeyTree(Strings.UninstallRegistryPath + @"\" + Strings.ProductName, false);
        }

        /// <summary>
        /// The installer package's own entries are named by their product code, so they are found
        /// by their DisplayName.
        /// </summary>
        public static void DeleteMSIEntryInRegistryIfExists()
        {
            // Opened writable so subkeys can be deleted. A missing Uninstall key means there is
            // nothing to do.
            using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(Strings.UninstallRegistryPath, true))
            {
                if (uninstallKey == null)
                {
                    return;
                }
                foreach (string entry in uninstallKey.GetSubKeyNames())
                {
                    using (RegistryKey key = uninstallKey.OpenSubKey(entry))
                    {
                        // Compared as an object, so a DisplayName that is missing or not a string
                        // never matches.
                        if (!Strings.ProductName.Equals(key.GetValue("DisplayName")))
                        {
                            continue;
                        }
                    }
                    // The entry's key has been closed by this point, before its tree is deleted.
                    Logger.Info("Deleting MSI entry {0}", entry);
                    // Deleting inside the loop is allowed because GetSubKeyNames returned a
                    // separate array.
                    uninstallKey.DeleteSubKeyTree(entry);
                }
            }
        }

        public static void DeleteBrilaLixFolders(string installDir, string dataDir, string gameManagerDir)
        {
            // Null folders, from absent registry values, are skipped. A folder listed twice is
            // deleted once, because the second pass finds it gone.
            foreach (string folder in new string[] { installDir, dataDir, gameManagerDir })
            {
                if (folder != null)
                {
                    DeleteFolder(folder);
                }
            }
        }

        public static void DeleteIdFileFromTemp()
        {
            DeleteFile(Path.Combine(Path.GetTempPath(), Strings.IdFileName));
        }

        private static void DeleteFile(string path)
        {
            // A missing file is not an error. A file that cannot be deleted throws to the caller.
            if (File.Exists(path))
            {
                Logger.Info("Deleting file {0}", path);
                File.Delete(path);
            }
        }

        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Logger.Info("Deleting folder {0}", path);
                // Recursive. A failure part way leaves whatever was not yet deleted.
                Directory.Delete(path, true);
            }
        }
    }
}
