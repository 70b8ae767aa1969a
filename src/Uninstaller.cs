/*
 * Entry point of the uninstaller. Main sets up logging, crash handlers and a certificate check,
 * then reads the command-line switches into static flags. When /tmp is given, it copies itself and
 * its support files to the temp folder, starts that copy and exits. Otherwise it enables DPI
 * awareness except on Windows XP and creates the UninstallationForm, which starts the uninstall
 * worker. It then runs a message loop that ends when the worker calls Application.Exit. The flags
 * are read by the copy step, the form and the crash handlers, so ParseArgs runs before the copy
 * step and the form.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Security;
using System.Net;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.InstallerUtils;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Logger = BrilaLix.renviNo.Common.Logger;

namespace BrilaLix.renviNo.Uninstaller
{
    static class Uninstaller
    {
        /// <summary>
        /// Set by /u, -u or :u; it marks the run as part of an upgrade, which skips the data backup
        /// prompt, folder deletion, install stats and all UI.
        /// </summary>
        static bool sIsUninstallDuringUpgrade = false;
        /// <summary>
        /// Set by /tmp, -tmp or :tmp. The relaunched copy is not given this switch, so it performs
        /// the uninstall instead of copying again.
        /// </summary>
        static bool sIsCopyToTempAndRun = false;
        /// <summary>
        /// Set by Keep_App; Android data is then backed up without asking the user.
        /// </summary>
        static bool sIsToKeepAppData = false;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetProcessDPIAware();

        /// <summary>
        /// Returns 0 once the message loop ends. Failure paths leave earlier through
        /// Environment.Exit: -1 for a worker error, -2 for a UI thread exception and -3 for any
        /// other unhandled exception. The temp relaunch and a user cancellation both exit with 0.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Logging and the exception handlers come first, so failures during argument parsing
            // or the copy step are recorded.
            Init();
            // Registers a server certificate check for this process's HTTPS connections made
            // through ServicePointManager.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(
                ValidateRemoteCertificate);

            ParseArgs(args);

            if (sIsCopyToTempAndRun)
            {
                Logger.Info("copy and run installer from temp set to true");
                CopyAndRunUninstallerFromTemp();
            }

            // for making uninstaller form UI appear sharp on dpi scaling > 100
            if (!Utils.IsOSWinXP())
            {
                SetProcessDPIAware();
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The constructor does all the work: it may show dialogs or exit the process, and it
            // starts the worker. The instance needs no variable because its event handlers stay
            // attached to the worker.
            new UninstallationForm(sIsUninstallDuringUpgrade, sIsToKeepAppData);
            // Runs without a main form, so closing the window does not end the loop; only
            // Application.Exit from the completion handler does.
            Application.Run();

            Logger.Info("the uinstaller is returing with exit code 0");
            return 0;
        }

        /// <summary>
        /// Copies the uninstaller with its config, tag, logger and library DLLs, and logo, then
        /// relaunches it with /u and Keep_App as given, and without /tmp, so the copy runs the uninstall.
        /// </summary>
        private static void CopyAndRunUninstallerFromTemp()
        {
            Logger.Info("CopyAndRunUninstallerFromTemp Start");
            // Files are taken from the registered install directory. Each missing one is skipped
            // by FileCopyToTemp, so the relaunch still happens with a partial set.
            string tempPath = Path.GetTempPath();
            string installDir = RegistryManager.Instance.InstallDir;

            string exeSourcePath = Path.Combine(installDir, Strings.QuadaVioExeName);
            string exeDestPath = Path.Combine(tempPath, Strings.QuadaVioExeName);
            FileCopyToTemp(exeSourcePath, exeDestPath);

            string configSourcePath = Path.Combine(installDir, Strings.QuadaVioExeConfigName);
            string configDestPath = Path.Combine(tempPath, Strings.QuadaVioExeConfigName);
            FileCopyToTemp(configSourcePath, configDestPath);

            string tagSourcePath = Path.Combine(installDir, "tag.txt");
            string tagDestPath = Path.Combine(tempPath, "tag.txt");
            FileCopyToTemp(tagSourcePath, tagDestPath);

            string loggerSourcePath = Path.Combine(installDir, Strings.BrilalixLoggerNativeDllName);
            string loggerDestPath = Path.Combine(tempPath, Strings.BrilalixLoggerNativeDllName);
            FileCopyToTemp(loggerSourcePath, loggerDestPath);

            string dllSourcePath = Path.Combine(installDir, Strings.BrilalixLibraryHandlerDll);
            string dllDestPath = Path.Combine(tempPath, Strings.BrilalixLibraryHandlerDll);
            FileCopyToTemp(dllSourcePath, dllDestPath);

            string productLogoSourcePath = Path.Combine(installDir, "ProductLogo.png");
            string productLogoDestPath = Path.Combine(tempPath, "ProductLogo.png");
            // This copy is the temp-folder logo that UninstallationForm falls back to when
            // ProductLogo.png is not in the working directory.
            FileCopyToTemp(productLogoSourcePath, productLogoDestPath);

            Logger.Info("All files copied, starting File exectuion from temp path");
            Process p = new Process();
            p.StartInfo.FileName = exeDestPath;
            // With both flags set the arguments are "/u Keep_App"; with only Keep_App they are
            // "Keep_App"; with neither they are empty.
            p.StartInfo.Arguments = (sIsUninstallDuringUpgrade ? "/u " : "") + (sIsToKeepAppData ? "Keep_App" : "");
            Logger.Info("Starting uninstaller process from temp path");
            p.Start();
            Logger.Info("CopyAndRunUninstallerFromTemp End");
            Logger.Info("Unistall process started , exiting");
            // The parent exits right after starting the copy without waiting for it, so Main goes
            // no further in this process.
            Environment.Exit(0);
        }

        /// <summary>
        /// A missing source is logged and skipped. An existing destination is deleted first,
        /// because File.Copy without overwrite throws IOException when the target exists.
        /// </summary>
        private static void FileCopyToTemp(string srcFilePath, string destFilePath)
        {
            if (!File.Exists(srcFilePath))
            {
                Logger.Info("srcfile does not exists {0}", srcFilePath);
                return;
            }
            else
            {
                Logger.Info("Copying file {0} to location {1}", srcFilePath, destFilePath);
            }
            if (File.Exists(destFilePath))
            {
                Logger.Info("File already exists at {0}, deleting it now", destFilePath);
                File.Delete(destFilePath);
            }
            File.Copy(srcFilePath, destFilePath);
        }


        /// <summary>
        /// Arguments match case-insensitively, may come in any order, and unknown ones are ignored.
        /// Keep_App is tested outside the else-if chain, but it cannot also match a /u or /tmp
        /// form, so each argument sets at most one flag.
        /// </summary>
        private static void ParseArgs(string[] args)
        {
            Logger.Info("Parsing args to installer");
            foreach (string arg in args)
            {
                if (arg.Equals("/u", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals("-u", StringComparison.OrdinalIgnoreCase) ||
                    arg.Equals(":u", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("The uninstall for upgrading process");
                    sIsUninstallDuringUpgrade = true;
                }
                else if (arg.Equals("/tmp", StringComparison.OrdinalIgnoreCase) ||
                         arg.Equals("-tmp", StringComparison.OrdinalIgnoreCase) ||
                         arg.Equals(":tmp", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Argument provided to copy and run uninstaller from temp folder");
                    sIsCopyToTempAndRun = true;
                }
                if (arg.Equals("Keep_App", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Argument provided to save the app data");
                    sIsToKeepAppData = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when policyErrors is None, so a name mismatch, a missing certificate
        /// or a chain error each reject the connection.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender,
                                                      X509Certificate cert,
                                                      X509Chain chain,
                                                      SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Opens the log at the uninstaller log path and installs two crash handlers. Each handler
        /// logs the exception, shows it only when UI is enabled outside an upgrade, and exits the
        /// process: -2 for UI thread exceptions and -3 for any other unhandled exception.
        /// </summary>
        private static void Init()
        {

            string logpath = InstallerUtils.InstallerUtils.GetUnInstallerLogPath();

            Logger.InitLogAtPath(logpath, "Installer");
            Logger.Info("CLR version {0}", Environment.Version);
            Logger.Info("IsAdministrator: {0}", Utils.IsAdministrator());

            // Add the event handler for handling UI thread exceptions to the event.
            Application.ThreadException += new ThreadExceptionEventHandler(
                (obj, evt) =>
                {
                    Logger.Error("Unhandled Thread Exception:");
                    Logger.Error(evt.Exception.ToString());

                    if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !sIsUninstallDuringUpgrade)
                    {
                        MessageBox.Show("Failed to Uninstall BrilaLix. error: " + evt.Exception.Message);
                    }

                    Environment.Exit(-2);
                });

            // Set the unhandled exception mode to force all Windows Forms errors to go through
            // our handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(
                (obj, evt) =>
                {
                    Logger.Error("Unhandled Application Exception:");
                    Logger.Error(evt.ExceptionObject.ToString());

                    if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !sIsUninstallDuringUpgrade)
                    {
                        // The message comes from ExceptionObject cast to Exception, since the
                        // event exposes the exception only as object.
                        MessageBox.Show("Failed to Uninstall BrilaLix. error: " + ((Exception)evt.ExceptionObject).Message);
                    }

                    Environment.Exit(-3);
                });
        }
    }
}
