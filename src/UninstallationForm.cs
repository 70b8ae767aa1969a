/*
 * Shows a progress window and drives the uninstall on a BackgroundWorker whose DoWork runs
 * ProductUninstall.StartUninstallation. The constructor always wires and starts the worker. Only
 * when UI is enabled and this is not an upgrade run does it also build the DPI-scaled layout, ask
 * for confirmation and show the window. Progress events carry a stage name that is looked up in
 * the localized string table to update the label and bar. The completion handler exits with -1 on
 * error, or ends the message loop with Application.Exit on success.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.InstallerUtils;
using BrilaLix.renviNo.Locale;

namespace BrilaLix.renviNo.Uninstaller
{
    public class UninstallationForm : Form
    {
        [DllImport("user32.dll", SetLastError = false)]
        private static extern int GetSystemMetrics(int which);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);
        /// <summary>
        /// Screen DPI divided by 96, set in InitializeComponent. At 144 DPI it is 1.5, so
        /// RearrangePixel(500) gives 750. At 120 DPI, RearrangePixel(15) is 18, because the cast
        /// truncates 18.75. It stays 1 when no UI is built.
        /// </summary>
        float scaleMultiplier = 1;
        private int RearrangePixel(int pixel)
        {
            return (int)(pixel * scaleMultiplier);
        }

        /// <summary>
        /// Index values passed to GetDeviceCaps; only LOGPIXELSX is read here.
        /// </summary>
        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
            VERTRES = 10,
            DESKTOPVERTRES = 117
        }

        BackgroundWorker bwUninstallProduct;

        ProgressBar uninstallationProgressBar;
        Label lblUninstallationStage;
        Label lblUninstallationText;
        PictureBox pictureBox1;
        IContainer components;

        bool isUninstallDuringUpgrade;
        bool isToKeepAppData;

        /// <summary>
        /// Localized stage text keyed by UninstallationStages names. It is set only when UI is
        /// shown, which is also the only case in which the progress handler reads it.
        /// </summary>
        static Dictionary<string, string> sLocalizedString;

        public UninstallationForm(bool isUninstallDuringUpgrade, bool isToKeepAppData)
        {
            InitializeBackgroundWorker();

            this.isUninstallDuringUpgrade = isUninstallDuringUpgrade;
            this.isToKeepAppData = isToKeepAppData;

            if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !isUninstallDuringUpgrade)
            {
                // Reads the horizontal DPI from the desktop device context and releases the
                // context before layout; every control size is derived from this DPI.
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                IntPtr desktop = g.GetHdc();
                int dpi = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSX);
                g.ReleaseHdc(desktop);
                g.Dispose();
                InitializeComponent(dpi);

                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                sLocalizedString = Locale.Strings.InitLocalization(null);

                // Any answer but Yes ends the process with exit code 0 before the worker starts,
                // so nothing is removed.
                if (!ConfirmUninstallation())
                {
                    Logger.Info("the user cancelled uninstallation, aborting Uninstallation");
                    Environment.Exit(0);
                }

                lblUninstallationText.Text = Locale.Strings.UninstallationFormMsg.Replace("\\n", "\n");
                Show();
            }

            // Runs on both the UI and the silent path. In the silent case the form is never shown,
            // and the worker's completion handler alone ends the application.
            bwUninstallProduct.RunWorkerAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the form in 96-DPI units scaled through RearrangePixel. The client area is
        /// 500x160, with a 50px logo at the top left and the message label to its right. The
        /// progress bar sits 20px above the bottom, and the stage label 25px above the bar. The
        /// logo comes from ProductLogo.png in the working directory, or from the temp folder when
        /// it is absent there, which is where the temp-copy launch puts it. Load failures are only
        /// logged.
        /// </summary>
        private void InitializeComponent(int dpi)
        {
            scaleMultiplier = dpi / 96f;
            int formWidth = RearrangePixel(500);
            int formHeight = RearrangePixel(160);
            SuspendLayout();
            ClientSize = new Size(formWidth, formHeight);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            Name = "UninstallationForm";
            Text = "Brilalix App Player";

            pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            pictureBox1.Location = new Point(RearrangePixel(15), RearrangePixel(15));
            pictureBox1.Name = "pictureBox1";
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.Size = new System.Drawing.Size(RearrangePixel(50), RearrangePixel(50));
            pictureBox1.TabIndex = 2;
            pictureBox1.TabStop = false;
            try
            {
                if (!File.Exists("ProductLogo.png"))
                {
                    pictureBox1.Image = Image.FromFile(Path.Combine(Path.GetTempPath(), "ProductLogo.png"));
                }
                else
                {
                    pictureBox1.Image = Image.FromFile("ProductLogo.png");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("got execption in using Productlogo ex:{0}", ex.ToString());
            }

            lblUninstallationText = new Label();
            lblUninstallationText.AutoSize = false;
            lblUninstallationText.Font = new Font(SystemFonts.DefaultFont.ToString(), RearrangePixel(16),
                                                            FontStyle.Regular, GraphicsUnit.Pixel, 0);
            lblUninstallationText.Location = new Point(pictureBox1.Right + RearrangePixel(15), RearrangePixel(20));
            lblUninstallationText.Name = "lblUninstallationText";
            lblUninstallationText.Size = new System.Drawing.Size(formWidth - (pictureBox1.Right + RearrangePixel(30)),
                                                                 RearrangePixel(60));
            lblUninstallationText.TabIndex = 3;

            uninstallationProgressBar = new ProgressBar();
            uninstallationProgressBar.Name = "uninstallationProgressBar";
            uninstallationProgressBar.Size = new System.Drawing.Size(formWidth - RearrangePixel(30), RearrangePixel(20));
            uninstallationProgressBar.Location = new System.Drawing.Point(RearrangePixel(15),
                                                                          formHeight -
                                                                          (uninstallationProgressBar.Height +
                                                                           RearrangePixel(20)));
            uninstallationProgressBar.TabIndex = 0;

            lblUninstallationStage = new Label();
            lblUninstallationStage.AutoSize = false;
            lblUninstallationStage.Text = "Removing BrilaLix";
            lblUninstallationStage.Font = new Font(SystemFonts.DefaultFont.ToString(), RearrangePixel(15),
                                                            FontStyle.Regular, GraphicsUnit.Pixel, 0);
            lblUninstallationStage.Location = new System.Drawing.Point(RearrangePixel(15),
                                                                       uninstallationProgressBar.Top - RearrangePixel(25));
            lblUninstallationStage.Name = "lblUninstallationStage";
            lblUninstallationStage.Size = new System.Drawing.Size(formWidth - RearrangePixel(30), RearrangePixel(20));
            lblUninstallationStage.TabIndex = 1;

            Controls.Add(lblUninstallationText);
            Controls.Add(pictureBox1);
            Controls.Add(lblUninstallationStage);
            Controls.Add(uninstallationProgressBar);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Returns true only for Yes; both No and Cancel abort. The default button is No.
        /// </summary>
        private bool ConfirmUninstallation()
        {
            Logger.Info("ConfirmUninstallation start");
            DialogResult result = MessageBox.Show(Locale.Strings.UninstallProductConfirmation,
                                                    "BrilaLix Uninstaller",
                                                    MessageBoxButtons.YesNoCancel,
                                                    MessageBoxIcon.Question,
                                                    MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                Logger.Info("User clicked yes, Will Start uninstalling");
                Logger.Info("ConfirmUninstallation end");
                return true;
            }
            else
            {
                Logger.Info("User choose no or closed the dialog, will cancel uninstallation");
                Logger.Info("ConfirmUninstallation end");
                return false;
            }
        }

        /// <summary>
        /// WorkerReportsProgress must be true, because ProductUninstall calls ReportProgress on
        /// this worker.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            bwUninstallProduct = new BackgroundWorker();
            bwUninstallProduct.DoWork += new DoWorkEventHandler(BWUninstallProductDoWork);
            bwUninstallProduct.WorkerReportsProgress = true;
            bwUninstallProduct.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(BWUninstallProductRunWorkerCompleted);
            bwUninstallProduct.ProgressChanged +=
                    new ProgressChangedEventHandler(BWUninstallProductProgressChanged);
        }

        /// <summary>
        /// e.Error holds any exception thrown by StartUninstallation. On error the process exits
        /// with -1, and the message is shown only when UI is enabled outside an upgrade. On success
        /// the label and bar are set to complete, the form is closed and an optional success box is
        /// shown. Application.Exit then ends the message loop so Main returns 0.
        /// </summary>
        private void BWUninstallProductRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.Error("the error message we get on uninstall complete is {0}", e.Error.Message);
                if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !isUninstallDuringUpgrade)
                {
                    MessageBox.Show(e.Error.Message);
                }
                Environment.Exit(-1);
                return;
            }
            Logger.Info("Uninstallation successful, returning 0");
            if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !isUninstallDuringUpgrade)
            {
                lblUninstallationStage.Text = "Uninstall Complete";
                uninstallationProgressBar.Value = 100;
                Logger.Info("Uninstallation successful, exiting");
                Close();
            }
            if (Oem.Instance.IsUninstallationPromptEnabled && !isUninstallDuringUpgrade)
            {
                MessageBox.Show("The product has been successfully uninstalled.", "Uninstall Wizard",
                                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                            MessageBoxDefaultButton.Button1);
            }
            Application.Exit();
        }

        private void BWUninstallProductDoWork(object sender, DoWorkEventArgs e)
        {
            ProductUninstall pUninstall = new ProductUninstall(isUninstallDuringUpgrade, isToKeepAppData, bwUninstallProduct);
            pUninstall.StartUninstallation();
        }

        private void BWUninstallProductProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (Oem.Instance.IsShowUIDuringInstallationUninstallation && !isUninstallDuringUpgrade)
            {
                Logger.Info("Updating the UI for progress changed");
                // UserState is the UninstallationStages name passed to ReportProgress and serves
                // as the key into the localized table; a name absent from the table throws
                // KeyNotFoundException.
                lblUninstallationStage.Text = sLocalizedString[(string)e.UserState];
                uninstallationProgressBar.Value = e.ProgressPercentage;
            }
        }
    }
}
