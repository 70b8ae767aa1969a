/*
 * Runs the removal steps on a BackgroundWorker thread. StartUninstallation reads the install paths
 * from the registry, stops the running app and, outside an upgrade, may back up Android user data
 * and open a feedback page. It then removes services, shortcuts, registry entries and folders, and
 * signals completion. Progress goes out through the worker's ReportProgress as a percentage plus
 * an UninstallationStages name, which the form maps to localized text. Most steps depend on
 * Oem.Instance flags, and an upgrade-time run skips the data backup, folder deletion and install
 * stats.
 */
using System;
using System.Windows.Forms;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.Common.Interop;
using BrilaLix.renviNo.InstallerUtils;
using BrilaLix.renviNo.Locale;
using System.Diagnostics;

namespace BrilaLix.renviNo.Uninstaller
{
    class ProductUninstall
    {
        const int PROC_KILL_TIMEOUT = 10000;
        /// <summary>
        /// Window message id that NotifyUninstallationCompletedToParentWindow sends; the receiving
        /// window has to recognize this same value.
        /// </summary>
        const uint UNINSTALL_COMPLETED_MESSAGE = 1033;

        /// <summary>
        /// These three are filled by AssignBrilalixEnvironment and stay null until it runs;
        /// gameManagerDir stays null unless the OEM has game manager data.
        /// </summary>
        string installDir;
        string dataDir;
        string gameManagerDir;

        bool isUninstallDuringUpgrade;
        bool isToKeepAppData;
        /// <summary>
        /// Supplied by UninstallationForm and used here only for ReportProgress, which throws
        /// InvalidOperationException unless WorkerReportsProgress is enabled.
        /// </summary>
        System.ComponentModel.BackgroundWorker bwUninstallProduct;

        public ProductUninstall(bool isUninstallDuringUpgrade, bool isToKeepAppData,
                                System.ComponentModel.BackgroundWorker bwUninstallProduct)
        {
            this.isUninstallDuringUpgrade = isUninstallDuringUpgrade;
            this.isToKeepAppData = isToKeepAppData;
            this.bwUninstallProduct = bwUninstallProduct;
        }

        /// <summary>
        /// Returns true only when the user picks Yes, and the default button is No. Choosing No, or
        /// running with the UI hidden, returns false. Cancel ends the whole process with exit code
        /// 0 from inside this call, so no later uninstall step runs.
        /// </summary>
        private bool AskUserForPreservingBSData()
        {
            if (Oem.Instance.IsShowUIDuringInstallationUninstallation)
            {
                // The localized text stores line breaks as a backslash followed by n, so these are
                // turned into real newlines before display.
                DialogResult res = MessageBox.Show(Locale.Strings.PreserveBSDataOnUninstall.Replace("\\n", "\n"),
                                                             "BrilaLix App Player",
                                                     MessageBoxButtons.YesNoCancel,
                                                     MessageBoxIcon.Asterisk,
                                                     MessageBoxDefaultButton.Button2);
                if (res == DialogResult.Yes)
                {
                    Logger.Info("User wants to preseve BSData");
                    return true;
                }
                else if (res == DialogResult.Cancel)
                {
                    Logger.Info("the user choose to exit installation, exiting unistallation");
                    Environment.Exit(0);
                }
                Logger.Info("continuing uninstallation without preserving bsData");
            }
            return false;
        }

        /// <summary>
        /// Process.Start on a URL hands it to the default browser. The query carries the user guid
        /// and a fixed version string. Any failure is only logged, so the uninstall continues.
        /// </summary>
        private void AskForFeedback()
        {
            Logger.Info("Asking for feedback");
            try
            {
                Process.Start(string.Format("{0}/uninstallfeedback?guid={1}&ver={2}", Common.Strings.ChannelsUrl,
                                            RegistryManager.Instance.UserGuid, "2.5.83.6332"));
            }
            catch (Exception ex)
            {
                Logger.Error("Looks like there is no browser available");
                Logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Called only for a full uninstall. If the OEM saves Android data and the user keeps it,
        /// Android user data is backed up. Gadget data is backed up only if that succeeds, and user
        /// info is backed up in either case. Otherwise the id file in temp is deleted. The feedback
        /// page opens afterwards, whichever branch ran.
        /// </summary>
        private void BSDataPreserve()
        {
            if (Oem.Instance.IsRestoreAndSaveAndroidData)
            {
                // isToKeepAppData short-circuits the prompt, so a Keep_App run never asks.
                if (isToKeepAppData || AskUserForPreservingBSData())
                {
                    Logger.Info("Preserve Android User Data");
                    BSData bsdata = new BSData();
                    bwUninstallProduct.ReportProgress(20, UninstallationStages.BACKINGUP_BRILALIX_DATA.ToString());
                    if (bsdata.PreserveAndroidUserData(dataDir))
                    {
                        bsdata.PreserveGadgetUserData(dataDir);
                    }
                    bsdata.BackUpUserInfo();
                }
                else
                {
                    InstallerUtils.InstallerUtils.DeleteIdFileFromTemp();
                }
            }
            if (Oem.Instance.IsUninstallationPromptEnabled)
            {
                AskForFeedback();
            }
        }


        /// <summary>
        /// Always returns true. Failures surface as exceptions, which the BackgroundWorker hands to
        /// the form's RunWorkerCompleted as e.Error. Reported progress goes 5, 20 (only when
        /// backing up), 45 and 80; the form sets 100 itself on completion.
        /// </summary>
        public bool StartUninstallation()
        {
            if (Oem.Instance.IsSendInstallationStats && !isUninstallDuringUpgrade)
            {
                // The started event is sent without waiting, while the completed event near the
                // end uses the blocking call.
                InstallationalStats.SendInstallEventAsync(InstallType.UNINSTALL.ToString(), InstallStatus.STARTED.ToString());
            }
            bwUninstallProduct.ReportProgress(5, UninstallationStages.STOPPING_BRILALIX.ToString());
            // Must run before BSDataPreserve and DeleteBrilaLixFolders, which both read the
            // directory fields it sets.
            AssignBrilalixEnvironment();
            if (Oem.Instance.IsAddMessagingSupport)
            {
                InstallerUtils.InstallerUtils.AddMessagingSupport();
            }
            Logger.Info("Running HD-Quit");
            // The app is stopped before its data is backed up and its services and folders are
            // removed.
            InstallerUtils.InstallerUtils.QuitBrilalixHard();
            if (!isUninstallDuringUpgrade)
            {
                BSDataPreserve();
            }

            bwUninstallProduct.ReportProgress(45, UninstallationStages.REMOVING_BRILALIX_SERVICES.ToString());
            BrilalixServices serv = new BrilalixServices(null);
            serv.UninstallBrilalixServices();

            bwUninstallProduct.ReportProgress(80, UninstallationStages.REMOVING_BRILALIX_FOLDERS.ToString());
            // Each listed name is removed from both the start launcher and the Start menu.
            System.ComponentModel.BindingList<string> shortcutFileNames = Oem.Instance.DeleteDesktopShortcutFileNames;
            if (shortcutFileNames.Count > 0)
            {
                foreach (string shortcutFile in shortcutFileNames)
                {
                    InstallerUtils.InstallerUtils.DeleteStartLauncherShortcut(shortcutFile);
                    InstallerUtils.InstallerUtils.DeleteStartMenuShortcut(shortcutFile);
                }
            }

            if (Oem.Instance.IsLocalAppDataToBeCleanedUp)
                InstallerUtils.InstallerUtils.CleanUpLocalAppData();
            if (Oem.Instance.IsLibraryShortcutToBeCreated)
                InstallerUtils.InstallerUtils.DeleteLibrary();
            InstallerUtils.InstallerUtils.DeleteBrilalixRegistry();
            // An upgrade-time run keeps the install, data and game manager folders, even though
            // the registry entries above are already gone.
            if (!isUninstallDuringUpgrade)
            {
                InstallerUtils.InstallerUtils.DeleteBrilaLixFolders(installDir, dataDir, gameManagerDir);
            }
            if (Oem.Instance.IsCreateControlPanelUninstallEntry)
            {
                InstallerUtils.InstallerUtils.DeleteControlPanelRegistry();
                InstallerUtils.InstallerUtils.DeleteMSIEntryInRegistryIfExists();
            }
            else
            {
                Logger.Info("Not deleting control panel registry as oem is not gamemanager or brilalix");
            }


            if (Oem.Instance.IsSendInstallationStats && !isUninstallDuringUpgrade)
            {
                InstallationalStats.SendInstallEvent(InstallType.UNINSTALL.ToString(), InstallStatus.COMPLETED.ToString());
            }

            // The target window's class name and title are elements 0 and 1 of the "tc_dt" entry
            // in sOemWindowMapper.
            if (Oem.Instance.IsNotifyChangesToParentWindow)
            {
                NotifyUninstallationCompletedToParentWindow(
                    InstallerUtils.InstallerUtils.sOemWindowMapper["tc_dt"][0],
                    InstallerUtils.InstallerUtils.sOemWindowMapper["tc_dt"][1]);
            }
            return true;
        }

        /// <summary>
        /// Nothing is sent when no matching window exists. Any exception is logged and swallowed,
        /// so a missing or failing parent window never fails the uninstall.
        /// </summary>
        private static void NotifyUninstallationCompletedToParentWindow(string className, string windowName)
        {
            Logger.Info("Sending UNINSTALL_COMPLETED message to class = {0}, window = {1}", className, windowName);
            try
            {
                IntPtr hWnd = Window.FindWindow(className, windowName);
                if (hWnd == IntPtr.Zero)
                {
                    Logger.Info("Unable to find window : {0}", className);
                }
                else
                {
                    Window.SendMessage(hWnd, UNINSTALL_COMPLETED_MESSAGE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error Occured, Err: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Copies the install and data directories from RegistryManager into fields. The game
        /// manager directory is read only for OEMs with game manager data.
        /// </summary>
        public void AssignBrilalixEnvironment()
        {
            Logger.Info("AssignBrilalixEnvironment start");
            installDir = RegistryManager.Instance.InstallDir;
            dataDir = RegistryManager.Instance.DataDir;

            Logger.Info(string.Format("bluetacksProgramFiles = {0}, brilalixProgramData = {1}", installDir,
                                                                                        dataDir));
            if (Oem.Instance.IsOemWithGameManagerData)
            {
                gameManagerDir = RegistryManager.Instance.GMInstallDir;
                Logger.Info(string.Format("BrilalixGameManagerData = {0}", gameManagerDir));
            }
            Logger.Info("AssignBrilalixEnvironment end");
        }
    }
}
