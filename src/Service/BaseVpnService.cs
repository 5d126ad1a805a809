/*
 * Holds the connection state shared by all VPN protocol services and the teardown they all use.
 * Subclasses implement Connect and set IsConnecting and IsConnect, whose setters raise
 * ConnectionStateChanged and, when IsConnect becomes true, report the protocol and server to the
 * API. Disconnect clears both flags, then Close undoes what a connect may have left: the child
 * process, the system proxy, a RAS connection and phone book entry, or the OpenVPN address lease,
 * and it finishes with a WinINet refresh.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using _VelbeVia.Models;
using _VelbeVia.Models.Events;
using DotRas;
using Console = System.Console;

namespace _VelbeVia.Service
{
    public abstract class BaseVpnService
    {
        public int ProcessId { get; set; }
        /// <summary>
        /// Close compares this value literally with openvpn, pptp, l2tp and ikev2 to choose its
        /// teardown steps; any other value skips both the RAS and the ipconfig step.
        /// </summary>
        public string ProtocolValue { get; set; } = "openvpn";
        public string ServerValue { get; set; } = "0";

        public bool Proxy { get; set; }

        public RasDialer Dialer { get; set; }
        public RasHandle Handle { get; set; }
        public string AdapterName { get; set; }
        private bool isConnect = false;


        public bool IsConnect
        {
            get => isConnect;

            set
            {
                this.isConnect = value;
                // Only IsConnect is filled in on these args, so listeners should read the flag
                // that matches the property that changed.
                this.ConnectionStateChanged?.Invoke(
                    this,
                    new ConnectionStateChangedEventArgs { IsConnect = this.isConnect });
                // Fire-and-forget: the returned task is discarded, so the reply goes unused and a
                // failed report is never observed. Every assignment of true sends a report, even
                // when the flag was already true.
                if (isConnect)
                {
                    var parameters = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "protocol", ProtocolValue.Trim() },
                        { "server", ServerValue.Trim() }
                    };
                    // Call GetAsync with action "USEDPROTOCOL" and these parameters
                    _ = _service.GetAsync<UsedProtocol>("USEDPROTOCOL", parameters);

                }

            }
        }

        /// <summary>
        /// Each service instance owns its own ApiService, so its retry counter is separate from the
        /// one in DataService.
        /// </summary>
        private readonly ApiService _service = new ApiService();

        private bool isConnecting = false;

        public bool IsConnecting
        {
            get => isConnecting;

            set
            {
                this.isConnecting = value;
                this.ConnectionStateChanged?.Invoke(
                    this,
                    new ConnectionStateChangedEventArgs { IsConnecting = this.isConnecting });
            }
        }

        public event System.EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        public abstract Task<bool> Connect(string configFile, string userName, string password,
            string serverName, string protocol);


        /// <summary>
        /// Declared with nint for the handle and buffer so one signature serves both 32-bit and
        /// 64-bit processes.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(nint hInternet, int dwOption, nint lpBuffer, int dwBufferLength);


        protected BaseVpnService()
        {
        }

        /// <summary>
        /// The flags are cleared first, so listeners see the disconnect before the slower teardown
        /// in Close runs.
        /// </summary>
        public void Disconnect()
        {
            this.IsConnect = false;
            this.IsConnecting = false;

            this.Close();
        }

        private void Close()
        {
            try
            {
                Tools.Log($"Closing connection. ProcessId: {ProcessId}");
                Console.WriteLine($"Closing connection. ProcessId: {ProcessId}");

                // 1) Kill the OpenVPN / other VPN process if needed
                if (this.ProcessId > 0)
                {
                    // Errors are caught locally so the proxy reset and network cleanup still run;
                    // GetProcessById throws when no process has that id, as after the VPN process
                    // has already exited.
                    try
                    {
                        var process = Process.GetProcessById(this.ProcessId);
                        if (process != null && !process.HasExited)
                        {
                            Tools.Log("Killing VPN process...");
                            Console.WriteLine("Killing VPN process...");
                            process.Kill();
                            // Waits up to five seconds for the kill to take effect before the
                            // network steps follow.
                            process.WaitForExit(5000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.Log($"Error during process termination: {ex.Message}");
                        Console.WriteLine($"Error during process termination: {ex.Message}");
                    }
                }

                // 2) Reset proxy if needed
                if (this.Proxy)
                {
                    Tools.Log("Resetting proxy settings.");
                    Console.WriteLine("Resetting proxy settings.");
                    Tools.SetProxy("127.0.0.1:", 0, 0);
                    // Clearing the flag keeps a second Close from resetting the proxy again.
                    this.Proxy = false;
                }

                // 3) If we connected with RAS (PPTP/L2TP/IKEv2)
                if (this.ProtocolValue == "pptp" || this.ProtocolValue == "l2tp" || this.ProtocolValue == "ikev2")
                {
                    Tools.Log("Disconnecting RAS VPN...");
                    Console.WriteLine("Disconnecting RAS VPN...");
                    this.DisconnectRasVpn();
                }

                // 4) If we connected with OpenVPN, do ipconfig /renew
                if (this.ProtocolValue == "openvpn")
                {
                    Tools.RunCommand("ipconfig", "/renew");
                }

                // 5) Refresh internet settings so apps pick up new network
                RefreshInternetSettings();

                Tools.Log("VPN disconnected successfully.");
                Console.WriteLine("VPN disconnected successfully.");
            }
            catch (Exception ex)
            {
                Tools.Log($"Error in Close(): {ex.Message}");
                Console.WriteLine($"Error in Close(): {ex.Message}");
            }
        }

        private void DisconnectRasVpn()
        {
            try
            {
                // If the dialer is busy, cancel the async dial
                if (this.Dialer?.IsBusy == true)
                {
                    Tools.Log("Canceling async dial...");
                    this.Dialer.DialAsyncCancel();
                }
                else if (this.Handle != null)
                {
                    // Or we can directly hang up if we have a known RasHandle
                    var connection = RasConnection.GetActiveConnectionByHandle(this.Handle);
                    if (connection != null)
                    {
                        Tools.Log("Hanging up RAS connection...");
                        connection.HangUp();
                    }
                    else
                    {
                        Tools.Log("No active RAS connection found.");
                    }
                }

                // Remove phone book entry if it still exists
                using (var rasPhoneBook = new RasPhoneBook())
                {
                    // Runs after either branch, including when neither a dialer nor a handle was
                    // set, and removes the entry named AdapterName from the current user's phone
                    // book.
                    rasPhoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
                    if (rasPhoneBook.Entries.Contains(this.AdapterName))
                    {
                        Tools.Log("Removing VPN entry from phone book...");
                        rasPhoneBook.Entries.Remove(this.AdapterName);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.Log($"Exception in DisconnectRasVpn(): {ex}");
            }
        }

        protected const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        protected const int INTERNET_OPTION_REFRESH = 37;

        // Notify OS that proxy/VPN settings changed => forces apps to pick new config
        protected void RefreshInternetSettings()
        {
            // Both calls pass a zero handle and no buffer, so they carry no data and only notify
            // WinINet; settings-changed comes first, then refresh reloads them.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            System.Console.WriteLine();
        }

        public class UsedProtocol
        {
            /// <summary>
            /// A list of the same type; the USEDPROTOCOL reply is deserialized into this shape,
            /// though the result is discarded.
            /// </summary>
            public System.Collections.Generic.List<UsedProtocol> List { get; set; }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GenerateConsoleCtrlEvent(ConsoleCtrlEvent sigevent, int dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool FreeConsole();

        // Delegate type to be used as the Handler Routine for SCCH
        private delegate bool ConsoleCtrlDelegate(ConsoleCtrlEvent sig);

        // Enumerated type for the control messages sent to the handler routine
        private enum ConsoleCtrlEvent
        {
            CTRL_C = 0,
            CTRL_BREAK = 1,
        }

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate handler, bool add);
    }
}
