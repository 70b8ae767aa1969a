using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading;

namespace BrilaLix.renviNo.Common
{
    public enum InstallType
    {
        UNINSTALL
    }

    public enum InstallStatus
    {
        STARTED,
        COMPLETED
    }

    /// <summary>
    /// Posts install events to the product's cloud; a failure is logged and never stops the caller.
    /// </summary>
    public static class InstallationalStats
    {
        public static void SendInstallEvent(string installType, string status)
        {
            Logger.Info("Sending install event {0} {1}", installType, status);
            try
            {
                NameValueCollection data = new NameValueCollection();
                data.Add("install_type", installType);
                data.Add("status", status);
                // RegistryManager read the guid once, so it is still sent after the product's
                // registry key has been deleted.
                data.Add("guid", RegistryManager.Instance.UserGuid);
                using (WebClient client = new WebClient())
                {
                    // UploadValues posts install_type, status and guid as a form to ChannelsUrl
                    // plus /stats/installevent.
                    client.UploadValues(Strings.ChannelsUrl + "/stats/installevent", data);
                }
                Logger.Info("Install event {0} {1} sent", installType, status);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to send install event {0} {1}: {2}", installType, status, ex.ToString());
            }
        }

        public static void SendInstallEventAsync(string installType, string status)
        {
            // The caller does not wait. Pool threads are background threads, so the event can be
            // lost if the process exits first.
            ThreadPool.QueueUserWorkItem(delegate { SendInstallEvent(installType, status); });
        }
    }
}
