using System;
using System.ComponentModel;
using System.Configuration;

namespace BrilaLix.renviNo.Common
{
    /// <summary>
    /// The OEM's settings, from the appSettings of the program's own config file, which travels
    /// with the exe when it is copied to temp.
    /// </summary>
    public class Oem
    {
        /// <summary>
        /// Properties hold no state. Each one reads appSettings when it is used.
        /// </summary>
        public static readonly Oem Instance = new Oem();

        public bool IsShowUIDuringInstallationUninstallation { get { return GetBool("IsShowUIDuringInstallationUninstallation"); } }
        public bool IsRestoreAndSaveAndroidData { get { return GetBool("IsRestoreAndSaveAndroidData"); } }
        public bool IsUninstallationPromptEnabled { get { return GetBool("IsUninstallationPromptEnabled"); } }
        public bool IsSendInstallationStats { get { return GetBool("IsSendInstallationStats"); } }
        public bool IsLocalAppDataToBeCleanedUp { get { return GetBool("IsLocalAppDataToBeCleanedUp"); } }
        public bool IsLibraryShortcutToBeCreated { get { return GetBool("IsLibraryShortcutToBeCreated"); } }
        public bool IsCreateControlPanelUninstallEntry { get { return GetBool("IsCreateControlPanelUninstallEntry"); } }
        public bool IsAddMessagingSupport { get { return GetBool("IsAddMessagingSupport"); } }
        public bool IsNotifyChangesToParentWindow { get { return GetBool("IsNotifyChangesToParentWindow"); } }
        public bool IsOemWithGameManagerData { get { return GetBool("IsOemWithGameManagerData"); } }

        /// <summary>
        /// Comma-separated in the config file.
        /// </summary>
        public BindingList<string> DeleteDesktopShortcutFileNames
        {
            get
            {
                // A missing key gives an empty list. Empty entries are dropped and names are not
                // trimmed, so "a,,b" gives two names and "a, b" gives "a" and " b".
                string value = ConfigurationManager.AppSettings["DeleteDesktopShortcutFileNames"] ?? "";
                return new BindingList<string>(value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        private static bool GetBool(string key)
        {
            // Only the text true, in any case, counts. A missing key or any other value gives
            // false.
            return string.Equals(ConfigurationManager.AppSettings[key], "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
