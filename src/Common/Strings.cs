using System.Configuration;

namespace BrilaLix.renviNo.Common
{
    public static class Strings
    {
        public const string QuadaVioExeName = "BrilaLixUninstaller.exe";
        public const string QuadaVioExeConfigName = "BrilaLixUninstaller.exe.config";
        public const string BrilalixLoggerNativeDllName = "BrilaLixLoggerNative.dll";
        public const string BrilalixLibraryHandlerDll = "BrilaLixLibraryHandler.dll";

        public const string ProductName = "BrilaLix App Player";
        public const string RegistryPath = @"Software\BrilaLix";
        /// <summary>
        /// Relative to HKLM. The product's own entry is the subkey named ProductName.
        /// </summary>
        public const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string ProductFolderName = "BrilaLix";
        public const string LibraryShortcutName = "Library.lnk";
        public const string IdFileName = "BrilaLixUserId.txt";
        /// <summary>
        /// Stopped and deleted in this order when BrilalixServices is given null.
        /// </summary>
        public static readonly string[] ServiceNames = { "BrilaLixDrv", "BrilaLixSvc" };
        /// <summary>
        /// Given without .exe, as Process.GetProcessesByName expects.
        /// </summary>
        public static readonly string[] ProcessNames = { "HD-Agent", "HD-Frontend", "HD-Player" };

        /// <summary>
        /// The product's cloud address, a setting in the program's config file.
        /// </summary>
        public static string ChannelsUrl
        {
            // Null when the setting is missing. It is read on each use.
            get { return ConfigurationManager.AppSettings["ChannelsUrl"]; }
        }
    }
}
