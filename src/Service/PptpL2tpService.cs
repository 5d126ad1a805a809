/*
 * Dials a Windows RAS VPN connection through DotRas. Connect writes one named entry into the user
 * phone book for PPTP, L2TP or IKEv2, sets credentials and starts an asynchronous dial; its
 * completion handler either sets IsConnect or tears everything down. The dialer, handle and entry
 * name are static, so the instance Connect and the static kill and killNow share them, and one
 * such connection is tracked at a time. killNow cancels a dial in progress or hangs up the active
 * connection, then removes the phone book entry so the next Connect can create it again.
 */
using DotRas;
using System;
using System.Security.Policy;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace _VelbeVia.Service
{
    public class PptpL2tpService : BaseVpnService
    {
        /// <summary>
        /// Host part of configFile, or the whole string when it has no colon.
        /// </summary>
        public string ServerIp = string.Empty;
        public string VpnProtocol = string.Empty;
        /// <summary>
        /// Taken from the text after the first colon of configFile and applied only to L2TP
        /// entries.
        /// </summary>
        public string PreSharedKey = string.Empty;
        private static string _adapterName = "xxxx";


        /// <summary>
        /// Static so the static kill path can cancel or hang up whatever the last Connect started.
        /// </summary>
        private static RasDialer _dialer;
        private static RasHandle _handle;


        /// <summary>
        /// configFile holds the server address, optionally followed by a colon and the pre-shared
        /// key; any protocol other than pptp or l2tp (case-insensitive) gets an IKEv2 entry.
        /// </summary>
        public override async Task<bool> Connect(string configFile,string userName,string password, string serverName,string protocol)
        {
            IsConnecting = true;
            ServerValue=serverName;
            ProtocolValue=protocol;
            ServerIp = configFile;
            VpnProtocol=protocol;

            // For example "host:secret" gives ServerIp "host" and PreSharedKey "secret"; only the
            // first two colon-separated parts are used.
            if (configFile.Contains(":"))
            {
                ServerIp = configFile.Split(':')[0];
                PreSharedKey = configFile.Split(':')[1];
            }


            Console.WriteLine("=== Starting VPN Connect ===");
            Console.WriteLine("ServerIp: " + ServerIp);
            Console.WriteLine("PreSharedKey: ****");
            Console.WriteLine("username: " + userName);
            Console.WriteLine("password: ****");

            try
            {
                _dialer = new RasDialer();

                using (var phoneBook = new RasPhoneBook())
                {
                    Console.WriteLine("Opening PhoneBook...");
                    phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));

                    // A leftover entry with this name makes the call return false while cleanup
                    // runs in the background, so a later call can create the entry afresh.
                    if (phoneBook.Entries.Contains(_adapterName))
                    {
                        kill();
                        return false;
                    }
                    Console.WriteLine("Selected protocol: " + VpnProtocol);
                    RasEntry entry;

                    if (VpnProtocol.Equals("pptp", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine("Creating PPTP entry...");
                        entry = RasEntry.CreateVpnEntry(
                            _adapterName,
                            ServerIp,
                            RasVpnStrategy.PptpOnly,
                            RasDevice.GetDeviceByName("(PPTP)", RasDeviceType.Vpn));
                    }
                    else if (VpnProtocol.Equals("l2tp", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine("Creating L2TP entry...");
                        entry = RasEntry.CreateVpnEntry(
                            _adapterName,
                            ServerIp,
                            RasVpnStrategy.L2tpOnly,
                            RasDevice.GetDeviceByName("(L2TP)", RasDeviceType.Vpn));
                    }
                    else
                    {
                        Console.WriteLine("Creating Ikev2 entry...");
                        entry = RasEntry.CreateVpnEntry(
                            _adapterName,
                            ServerIp,
                            RasVpnStrategy.Ikev2Only,
                            RasDevice.GetDeviceByName("(IKEv2)", RasDeviceType.Vpn));
                    }
                   
                    Console.WriteLine("Adding entry to phone book...");
                    phoneBook.Entries.Add(entry);

                    entry.Options.PreviewDomain = false;
                    entry.Options.ShowDialingProgress = false;
                    entry.Options.PromoteAlternates = false;
                    entry.Options.DoNotNegotiateMultilink = false;

                    // MPPEAny is set on every entry, whichever protocol was chosen.
                    entry.EncryptionType = RasEncryptionType.MPPEAny;



                    // Only L2TP entries use the pre-shared key, which is stored as the entry's
                    // client key credential.
                    if (VpnProtocol.Equals("L2TP", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine("Setting pre-shared key...");
                        entry.Options.UsePreSharedKey = true;
                        entry.UpdateCredentials(RasPreSharedKey.Client, PreSharedKey);
                    }

                    // Writes the options and key set after Add back to the phone book before
                    // dialing.
                    entry.Update();

                    _dialer.EntryName = _adapterName;
                    _dialer.PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User);
                    _dialer.Credentials = new System.Net.NetworkCredential(userName, password);

                    // Eventها
                    _dialer.StateChanged += (sender, args) =>
                    {
                        Console.WriteLine($"Dialing State Changed: {args.State}");
                    };

                    // Runs when the asynchronous dial ends; each outcome other than Connected
                    // removes the entry through kill and clears IsConnecting, while success only
                    // sets IsConnect.
                    _dialer.DialCompleted += (sender, args) =>
                    {
                        if (args.Cancelled)
                        {
                            Console.WriteLine("Dial canceled by user.");
                            kill();
                            IsConnecting = false;
                        }
                        else if (args.TimedOut)
                        {
                            Console.WriteLine("Dial timed out.");
                            kill();
                            IsConnecting = false;
                        }
                        else if (args.Error != null)
                        {
                            Console.WriteLine("Dial error: " + args.Error.Message);
                            kill();
                            IsConnecting = false;
                        }
                        else if (args.Connected)
                        {
                            Console.WriteLine("Dial succeeded and connected!");
                            IsConnect=true;
                        }
                        else
                        {
                            Console.WriteLine("Dial failed.");
                            kill();
                            IsConnecting = false;
                        }
                    };

                    // شروع اتصال
                    Console.WriteLine("Starting async dial...");
                    // DialAsync returns at once. The handle is kept so killNow can hang up the
                    // connection later.
                    _handle = _dialer.DialAsync();
                }
                 
                // Publishes the handle, dialer and entry name through the inherited members; an
                // exception earlier in the try skips this.
                Handle = _handle;
                Dialer = _dialer;
                AdapterName = _adapterName;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in Connect(): " + ex.ToString());
            }
            // DialAsync does not wait for the dial, so this returns IsConnect as it stands now;
            // the actual outcome is set later by DialCompleted.
            return IsConnect;
        }

        /// <summary>
        /// Runs killNow on the thread pool so callers, including the DialCompleted handler, do not
        /// wait for hang-up and entry removal.
        /// </summary>
        public static void kill()
        {
            Task.Run(() => { killNow(); });
        }
        public static void killNow()
        {
            Console.WriteLine("=== Disconnecting VPN ===");

            try
            {
                // A dial still in progress is cancelled; otherwise the connection behind the saved
                // handle is hung up if it is still active.
                if (_dialer?.IsBusy == true)
                {
                    Console.WriteLine("Canceling async dial...");
                    _dialer.DialAsyncCancel();
                }
                else if (_handle != null)
                {
                    var conn = RasConnection.GetActiveConnectionByHandle(_handle);

                    if (conn != null)
                    {
                        Console.WriteLine("Hanging up connection...");
                        conn.HangUp();
                    }
                    else
                    {
                        Console.WriteLine("No active connection found.");
                    }
                }

                // حذف ورودی از شماره‌گیر
                using (var phoneBook = new RasPhoneBook())
                {
                    // The entry is removed whether or not anything was cancelled or hung up, which
                    // lets the next Connect pass its existing-entry check.
                    phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));

                    if (phoneBook.Entries.Contains(_adapterName))
                    {
                        Console.WriteLine("Removing VPN entry from phone book.");
                        phoneBook.Entries.Remove(_adapterName);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in Disconnect(): " + ex.ToString());
            }
        }



    }
}
