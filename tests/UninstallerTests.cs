using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BrilaLix.renviNo.Uninstaller.Tests
{
    /// <summary>
    /// Each test lays out a stand-in installation with stubs/install.sh, starts the built program
    /// on it as a user does, and reads what it did.
    /// </summary>
    public class UninstallerTests
    {
        const string Guid = "6f1c2a4e-0b7d-4c5e-9a3f-2d8e1b7c4a90";
        const string IdFile = "tmp/BrilaLixUserId.txt";
        const string Log = "tmp/BrilaLixUninstaller.log";
        const string HklmKey = "registry/LocalMachine/software/brilalix";
        const string UninstallKeys = "registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/";

        /// <summary>
        /// The repo root is taken as four folders above the test binaries, and stubs/install.sh is
        /// found from there.
        /// </summary>
        static readonly string sRepo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own empty root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "brilalix-" + System.Guid.NewGuid().ToString("N"));

        /// <summary>
        /// No UI and a closed stats port unless the settings say otherwise.
        /// </summary>
        void Install(params string[] settings)
        {
            // install.sh gets the root, then key=value settings, with the test's own settings
            // after the defaults. Nothing normally listens on loopback port 9, so stats sends fail
            // and are only logged.
            Assert.Equal(0, Bash("\"" + sRepo + "/stubs/install.sh\" \"" + root + "\" IsShowUIDuringInstallationUninstallation=false " +
                                 "IsUninstallationPromptEnabled=false ChannelsUrl=http://127.0.0.1:9 " + string.Join(" ", settings)));
        }

        int Run(string args)
        {
            // env sets up the stubbed environment. timeout stops a hung run after 60 s and then
            // exits with 124.
            return Bash(". ./env && cd install && timeout 60 mono BrilaLixUninstaller.exe " + args);
        }

        int Bash(string command)
        {
            // Created on first use so it can be the working directory.
            Directory.CreateDirectory(root);
            // The command is wrapped in single quotes, so it must not contain any itself.
            ProcessStartInfo info = new ProcessStartInfo("bash", "-c '" + command + "'");
            info.UseShellExecute = false;
            info.WorkingDirectory = root;
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        bool Exists(string path)
        {
            // True for a file or a folder, so registry keys laid out as folders can be checked the
            // same way.
            return File.Exists(Path.Combine(root, path)) || Directory.Exists(Path.Combine(root, path));
        }

        string Read(string path)
        {
            return File.ReadAllText(Path.Combine(root, path));
        }

        [Fact]
        public void UpgradeShowsNothingRemovesRegistryAndServicesAndKeepsFolders()
        {
            // With /u, nothing is shown and no event is sent, even with the UI and prompt settings
            // on.
            Install("IsShowUIDuringInstallationUninstallation=true", "IsUninstallationPromptEnabled=true");
            Assert.Equal(0, Run("/u"));
            Assert.False(Exists(HklmKey));
            // services holds one file per installed stub service, so empty means both were
            // deleted.
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "services")));
            Assert.True(Exists("install/BrilaLixUninstaller.exe"));
            Assert.True(Exists("data/Android/Data.vdi"));
            Assert.True(Exists(IdFile));
            Assert.DoesNotContain("ConfirmUninstallation", Read(Log));
            Assert.DoesNotContain("install event", Read(Log));
        }

        /// <summary>
        /// One of the two services is not there: it is passed over.
        /// </summary>
        [Fact]
        public void UninstallRemovesTheProduct()
        {
            Install();
            // With its stub file gone, stopping BrilaLixDrv reports 1060.
            File.Delete(Path.Combine(root, "services/BrilaLixDrv"));
            Assert.Equal(0, Run(""));
            Assert.Contains("Service BrilaLixDrv is not installed", Read(Log));
            Assert.Empty(Process.GetProcessesByName("HD-Agent"));
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "services")));
            foreach (string removed in new string[] { "home/Desktop/BrilaLix App Player.lnk", "home/Desktop/Library.lnk",
                     "home/.local/share/BrilaLix", HklmKey, "home/.mono/registry/CurrentUser/software/brilalix",
                     UninstallKeys + "brilalix app player", UninstallKeys + "{5b0e3f1c-7a52-4d0e-8c61-1f2a9e4b7d33}",
                     "install", "data", IdFile, "tmp/BrilaLixSetup" })
            {
                Assert.False(Exists(removed), removed);
            }
            // An Uninstall entry with a different DisplayName must survive.
            Assert.True(Exists(UninstallKeys + "{0a9d7c2e-3f14-4b6a-9e58-6c1d2b3a4f55}"));
            Assert.Contains("Deleting folder " + root + "/install", Read(Log));
        }

        /// <summary>
        /// The copy is given the other arguments.
        /// </summary>
        [Fact]
        public void TmpRunsTheUninstallFromACopyInTemp()
        {
            Install();
            Assert.Equal(0, Run("/tmp Keep_App"));
            // The copy in temp finishes after the launcher has exited, so the log is polled for
            // its last line for up to 30 s (300 × 100 ms).
            for (int i = 0; i < 300 && !Read(Log).Contains("returing with exit code 0"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(Exists("install"));
            foreach (string copied in new string[] { "BrilaLixUninstaller.exe", "BrilaLixUninstaller.exe.config", "tag.txt", "ProductLogo.png" })
            {
                Assert.True(Exists("tmp/" + copied), copied);
            }
            Assert.True(Exists("tmp/BrilaLixSetup/Android/Data.vdi"));
        }

        [Fact]
        public void ParentWindowIsToldTheUninstallCompleted()
        {
            Install("IsNotifyChangesToParentWindow=true");
            Assert.Equal(0, Run(""));
            // The stub window file records each message it received, one per line.
            Assert.Equal("1033\n", Read("windows/TcDtMainWindowClass/TC Desktop"));
        }

        [Fact]
        public void MissingServiceToolFailsTheUninstall()
        {
            Install();
            File.Delete(Path.Combine(root, "bin/sc.exe"));
            // The failure to start sc.exe ends the program with 255, before any folder is removed.
            Assert.Equal(255, Run(""));
            Assert.Contains("ERROR: the error message we get on uninstall complete is ApplicationName='sc.exe'", Read(Log));
            Assert.True(Exists("install"));
        }

        /// <summary>
        /// Gadget data is kept only when there is Android data to keep; the user info is kept either way.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KeepAppKeepsTheUsersData(bool hasAndroidData)
        {
            Install();
            // Deleted first, so the id file found afterwards can only have come from this run.
            File.Delete(Path.Combine(root, IdFile));
            if (!hasAndroidData)
            {
                Directory.Delete(Path.Combine(root, "data/Android"), true);
            }
            Assert.Equal(0, Run("Keep_App"));
            Assert.False(Exists("data"));
            Assert.Equal(hasAndroidData, Exists("tmp/BrilaLixSetup/Android/Data.vdi"));
            Assert.Equal(hasAndroidData, Exists("tmp/BrilaLixSetup/UserData/Gadget/gadget.json"));
            Assert.Equal(Guid, Read(IdFile));
        }

        /// <summary>
        /// The completion event is answered only once the start event, sent on a background thread,
        /// has come too, so the program cannot end before it.
        /// </summary>
        [Fact]
        public void UninstallEventsAreSentWithTheGuid()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped so that HttpListener
            // can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener stats = new HttpListener();
            stats.Prefixes.Add(url + "/");
            stats.Start();
            List<string> events = new List<string>();
            Thread server = new Thread(() =>
            {
                List<HttpListenerContext> requests = new List<HttpListenerContext>();
                // Exactly two requests are read. No response is sent until both have arrived.
                for (int i = 0; i < 2; i++)
                {
                    requests.Add(stats.GetContext());
                    // Path plus form body, for example
                    // /stats/installevent?install_type=UNINSTALL&status=STARTED&guid=6f1c….
                    events.Add(requests[i].Request.Url.AbsolutePath + "?" + new StreamReader(requests[i].Request.InputStream).ReadToEnd());
                }
                requests.ForEach(request => request.Response.Close());
            });
            server.IsBackground = true;
            server.Start();
            try
            {
                Install("ChannelsUrl=" + url);
                Assert.Equal(0, Run(""));
            }
            finally
            {
                // Closed even when the install or the run fails.
                stats.Close();
            }
            // Sorted because the two events can arrive in either order. COMPLETED sorts before
            // STARTED.
            events.Sort();
            Assert.Equal(new string[] {
                "/stats/installevent?install_type=UNINSTALL&status=COMPLETED&guid=" + Guid,
                "/stats/installevent?install_type=UNINSTALL&status=STARTED&guid=" + Guid }, events);
        }
    }
}
