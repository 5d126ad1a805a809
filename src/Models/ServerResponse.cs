/*
 * Shape of the app-details reply: update details, support and social links, FAQ entries keyed by
 * string, the list of free servers and an optional message to show in a dialog.
 */
using System.Collections.Generic;

namespace _VelbeVia.Models
{
    /// <summary>
    /// Reply of GETAPPDETAILS.
    /// </summary>
    public class ServerResponse
    {
        /// <summary>
        /// Tools.UpdateApplication reads this through App.Response and hands it to
        /// UpdateApplicationWindow.
        /// </summary>
        public WindowsUpdateDetails WindowsUpdateDetails { get; set; }
        public string TelegramSupportId { get; set; }
        public string TelegramChannelId { get; set; }
        public string RechargeAccountLink { get; set; }
        public string InstagramLink { get; set; }
        public Dictionary<string, OriginalItem> faq { get; set; }
        public List<FreeServer> FreeServers { get; set; }
        /// <summary>
        /// Tools.ShowDialog shows it only when the response and this object are present and Message
        /// is non-empty.
        /// </summary>
        public CustomDialogStatus DialogStatus { get; set; }
    }

    public class WindowsUpdateDetails
    {
        public string UpdateVersion { get; set; }
        public string ForcedUpdate { get; set; }
        public string UpdateLink { get; set; }
    }

    public class FreeServer
    {
        public string ServerId { get; set; }
        public string ServerName { get; set; }
        /// <summary>
        /// Turned into a PingState by Tools.StateConvert.
        /// </summary>
        public string ServerSignal { get; set; }
        public string ServerGroup { get; set; }
        public string Protocols { get; set; }
        public string ServerImageName { get; set; }
        public string ServerUsername { get; set; }
        public string ServerPassword { get; set; }
    }

    public class OriginalItem
    {
        public string question { get; set; }
        public string answer { get; set; }
    }

    public class CustomDialogStatus
    {
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public string ButtonLink { get; set; }
    }
}
