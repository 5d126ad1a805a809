/*
 * Main VPN screen: it lists the protocols available to the logged-in user's group, builds
 * expandable country groups of servers for the checked protocol, and connects or disconnects
 * through a protocol-specific BaseVpnService. The constructor creates one radio button per
 * protocol. Checking a button rebuilds the server list and preselects a server. LoadLastServer
 * then restores the protocol and server saved after the last successful connection. Connection
 * state arrives through VpnOnConnectionStateChanged, which updates IsConnect and IsConnecting, the
 * status label, the public IP display and the elapsed-time timer. Changing protocol or server
 * while connected disconnects first, and the connect button toggles between connecting and
 * disconnecting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using _VelbeVia.CustomContols;
using _VelbeVia.Models;
using _VelbeVia.Service;
using Application = System.Windows.Application;

namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        #region Properties

        public ServerResponse Response { get; set; }
        public FilesViewModel FileModel { get; set; }
        /// <summary>
        /// Counts the connection time; it runs on the UI dispatcher and is started only by the
        /// connected-state handler.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer timer;

        private TimeSpan elapsedTime;

        /// <summary>
        /// The group holding the currently selected server, so its highlight can be switched off
        /// when another server is picked.
        /// </summary>
        private ccExpander selectedExpander;

        public LoginViewModel Login { get; set; }
        /// <summary>
        /// Set by the state handler and by Disconnect; ConnectVPN_Click reads this and IsConnecting
        /// to choose between connecting and disconnecting.
        /// </summary>
        public bool IsConnect { get; set; }

        public bool IsConnecting { get; set; }


        private readonly Service.ApiService _service = new ApiService();

        /// <summary>
        /// Name of the checked protocol, used to filter servers and saved to settings once a
        /// connection succeeds.
        /// </summary>
        private string protocol = string.Empty;
        /// <summary>
        /// Connect replaces this with a new service for each connection; Disconnect acts on
        /// whichever instance is current.
        /// </summary>
        private Service.BaseVpnService vpn = new OpenVpnService();

        #endregion Properties

        public MainPage(LoginViewModel model)
        {
            InitializeComponent();

            // Bindings on this page resolve against the page object itself.
            DataContext = this;

            Login = model;

            Response = App.Response;

            FileModel = App.Servers;

            _ = Tools.ShowDialog();
            // Takes each distinct Protocols string among free servers whose ServerGroup contains
            // the user's group name. For example, servers with OpenVPN, Cisco, OpenVPN give two
            // buttons. Distinct is case-sensitive, so OpenVPN and openvpn would give two buttons.
            var protocols = Response.FreeServers.Where(a => a.ServerGroup.Contains(Login.GroupName)).Select(a => a.Protocols).Distinct().ToList();

            Style resourceStyle = (Style)this.FindResource("SelectProtcols");
            foreach (var protocol in protocols)
            {
                var selected = new RadioButton { Content = protocol, Style = resourceStyle };
                // The handler is attached before the button is added, so checking the first button
                // below already builds the server list.
                selected.Checked += SelectProtocls_Checked;
                spPanel.Children.Add(selected);
            }
            (spPanel.Children[0] as RadioButton).IsChecked = true;



            // The timer is created only after the first radio button has been checked. The Checked
            // handler reaches ResetTimer only through Disconnect, which it calls only when
            // IsConnect is true, and IsConnect is still false at this point.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            elapsedTime = TimeSpan.Zero;

            // This first service is subscribed too, although Connect swaps in a freshly subscribed
            // instance before each connection.
            vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;

            // Runs last, so the restored protocol and server override the default selection made
            // by checking the first radio button.
            LoadLastServer();
        }




        /// <summary>
        /// Adds one second per tick instead of measuring wall time. The hh format shows only the
        /// hours part of the TimeSpan, so after 25 hours the text reads 01:00:00.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            elapsedTime = elapsedTime.Add(TimeSpan.FromSeconds(1));
            txtimer.Text = elapsedTime.ToString(@"hh\:mm\:ss");
        }
        #region Events
        /// <summary>
        /// Moves the highlight from the previous group to the clicked server and drops a live
        /// connection. The user must press connect again to use the new server.
        /// </summary>
        private async void SelectServerForConnect_Click(object sender, RoutedEventArgs e)
        {
            selectedExpander?.OffServer();

            // Expects the sender to be an ExpenderItem; SetServer dereferences it, so any other
            // sender type throws there.
            ExpenderItem country = sender as ExpenderItem;
            SetServer(country);
            countryPopup.IsOpen = false;

            if (IsConnect)
            {
                await Disconnect(btnProtocols.Content.ToString());
            }
        }


        /// <summary>
        /// Shows the server in the cnCountry selector and marks it inside its group. The item's Tag
        /// must hold its owning ccExpander, which becomes selectedExpander; a null item or Tag
        /// throws on the next line.
        /// </summary>
        private void SetServer(ExpenderItem country)
        {
            selectedExpander = country?.Tag as ccExpander;
            cnCountry.ImageSource = selectedExpander.HeaderExpander.CountryImage;
            cnCountry.Content = country?.City;
            // Clears the public IP text that the connected-state handler writes into this Tag.
            cnCountry.Tag = "";
            cnCountry.Server = country.Server;
            selectedExpander.OnServer(country.Uid);
        }

        private void SelectCountry_Click(object sender, RoutedEventArgs e)
        {
            countryPopup.IsOpen = true;
        }

        private void SelectProtocls_Click(object sender, RoutedEventArgs e)
        {
            pupProtocols.IsOpen = true;
        }



        /// <summary>
        /// Rebuilds the country list for the newly checked protocol, disconnecting first if
        /// connected, and preselects a server. Any exception along the way reloads the page.
        /// </summary>
        private async void SelectProtocls_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                pupProtocols.IsOpen = false;
                spCountries.Children.Clear();
                cnCountry.ResetStyle();
                if (IsConnect)
                {
                    await Disconnect(btnProtocols.Content.ToString());
                }
                // The radio's Content becomes both the button text and the protocol filter;
                // Connect later lowercases it to pick the service.
                btnProtocols.Content = (sender as RadioButton).Content;
                protocol = btnProtocols.Content.ToString();

                // Matches each server's Protocols text by case-insensitive substring, then groups
                // by ServerImageName, so servers sharing an image share one expander.
                List<IGrouping<string, FreeServer>> countries = Response.FreeServers.Where(a => a.Protocols.ToLower().Contains(protocol.ToLower())).GroupBy(a => a.ServerImageName).ToList();
                foreach (IGrouping<string, FreeServer> country in countries)
                {
                    var expander = new ccExpander(country);
                    expander.Click += SelectServerForConnect_Click;
                    spCountries.Children.Add(expander);
                }

                // Preselects the first server of the first shown group; with no matching server
                // Children[0] throws and the catch below reloads the page.
                SetServer(((spCountries.Children[0] as ccExpander).Content as StackPanel).Children[0] as ExpenderItem);

            }
            catch (Exception)
            {
                this.NavigationService.Refresh();
            }
        }

        #endregion Events

        #region Menu

        private void OpenMenu_Click(object sender, RoutedEventArgs e)
        {
            popupMenu.IsOpen = true;
        }
        /// <summary>
        /// Uses e.Source, the element that raised the routed event, and acts only on the About tag.
        /// </summary>
        private void OpenPopup_Click(object sender, RoutedEventArgs e)
        {
            var tag = (e.Source as ccButtonIcon).Tag.ToString();
            if (tag == "About") { NavigationService.Navigate(new AboutPage()); }
        }

        /// <summary>
        /// Opens a link in chrome.exe chosen by the button's Tag; the Telegram and Instagram cases
        /// append values from App.Response to fixed prefixes.
        /// </summary>
        private void Redirect_Click(object sender, RoutedEventArgs e)
        {

            var tag = (sender as ccButtonIcon).Tag.ToString();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "chrome.exe";

            Process process = new Process();
            switch (tag)
            {
                case "Telegram":
                    startInfo.Arguments = "t.me/" + App.Response.TelegramChannelId;
                    break;
                case "Recharge":
                    startInfo.Arguments = (App.Response.RechargeAccountLink) ?? "";
                    break;
                case "SpeedTest":
                    startInfo.Arguments = "www.speedtest.net";
                    break;
                case "Instagram":
                    startInfo.Arguments = "https://www.instagram.com/" + App.Response.InstagramLink;
                    break;
            }


            // An unmatched tag leaves Arguments as an empty string, which passes this check and
            // still starts the browser.
            if (!startInfo.Arguments.Contains("-1"))
            {
                process.StartInfo = startInfo;
                _ = process.Start();
            }

        }

        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {

            NavigationService.Navigate(new UserInfoPage(Login));

        }

        /// <summary>
        /// Asks the API to remove this device for the current user. Only a SUCCESS status deletes
        /// the stored key and shuts the application down; any other status leaves the page as it
        /// is, with no message.
        /// </summary>
        private async void Loguot_Click(object sender, RoutedEventArgs e)
        {
            var id = Tools.CurrentId("");

            var remove = await _service.GetAsync<ResultRemoveViewModel>("DELDEVICE", new Dictionary<string, string>
            {
                ["user"] = App.UserName,
                ["device"] = id
            });

            if (remove.Status == "SUCCESS")
            {
                _ = Tools.DeleteSubKey();
                Application.Current.Shutdown();
            }



        }


        #endregion Menu


        /// <summary>
        /// Toggles the connection. It resolves credentials and the config for the selected server,
        /// then disconnects if connected or connecting, or otherwise starts a connection.
        /// </summary>
        private async void ConnectVPN_Click(object sender, RoutedEventArgs e)
        {
            FreeServer server = App.Response.FreeServers.FirstOrDefault(a => a.ServerId == cnCountry.Server.ServerId);

            // An empty ServerUsername or ServerPassword means the account's own credentials are
            // used.
            var user = server.ServerUsername == "" ? App.UserName : server.ServerUsername;

            var pass = server.ServerPassword == "" ? App.Password : server.ServerPassword;

            // Finds the config by matching the file Id, as text, to ServerId; for example, Id 12
            // matches ServerId "12". With no match, reading File throws on this line.
            var config = App.Servers.List.FirstOrDefault(a => a.Id.ToString() == cnCountry.Server.ServerId).File;

            // The entry with this name stands for a random pick among the other servers that offer
            // the current protocol.
            if (server.ServerName == "اتصال هوشمند")
            {
                var list = Response.FreeServers.Where(s => s.Protocols.ToLower().Contains(protocol.ToLower()) && s.ServerName != "اتصال هوشمند").ToList();
                var rnd = new Random();
                // Random.Next(n) returns 0 to n-1. With an empty list it returns 0 and the indexer
                // throws.
                FreeServer selected = list[rnd.Next(list.Count)];
                server = selected;
                Console.WriteLine(server.ServerName);
                cnCountry.Server = selected;
                // Looks for the shown item of the picked server so the selector and highlight
                // follow the random choice. If it is not shown, only cnCountry.Server changes.
                var shownItem = spCountries.Children.OfType<ccExpander>().SelectMany(expander => (expander.Content as StackPanel)?.Children.OfType<ExpenderItem>()).FirstOrDefault(item => item.Server.ServerId == selected.ServerId);
                if (shownItem != null)
                {
                    SetServer(shownItem);
                }

                // Unlike the lookup above, a missing config here yields null instead of throwing.
                config = App.Servers.List.FirstOrDefault(a => a.Id.ToString() == selected.ServerId)?.File;
                user = string.IsNullOrEmpty(selected.ServerUsername) ? App.UserName : selected.ServerUsername;

                pass = string.IsNullOrEmpty(selected.ServerPassword) ? App.Password : selected.ServerPassword;

            }


            // The same button both starts and stops, so a press during an attempt in progress also
            // calls Disconnect.
            if (IsConnect || IsConnecting)
            {
                await Disconnect(btnProtocols.Content.ToString());
            }
            else
            {
                // Set before awaiting Connect, so a second press during the attempt goes to
                // Disconnect.
                IsConnecting = true;
                await Connect(btnProtocols.Content.ToString(), config, user, pass, server.ServerName);
            }
        }


        /// <summary>
        /// Lowercases the protocol name and creates the matching service. The state handler is
        /// attached before connecting, so early state events reach the page. A name with no
        /// matching case leaves vpn unchanged and returns without connecting.
        /// </summary>
        public async Task Connect(string selectedProtocol, string configFile, string username, string password, string serverName)
        {
            selectedProtocol = selectedProtocol.ToLower();

            switch (selectedProtocol)
            {
                case "openvpn":
                    vpn = new OpenVpnService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "cisco":

                    vpn = new OpenConnectService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;


                case "v2ray":
                    vpn = new V2rayService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "wireguard":
                    vpn = new V2rayService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "warp":
                    vpn = new WarpService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "pptp":
                    vpn = new PptpL2tpService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "l2tp":
                    vpn = new PptpL2tpService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
                case "ikev2":
                    vpn = new PptpL2tpService();
                    vpn.ConnectionStateChanged += VpnOnConnectionStateChanged;
                    await vpn.Connect(configFile, username, password, serverName, selectedProtocol);
                    break;
            }
        }
        /// <summary>
        /// Mirrors the service's state flags and queues every control change with
        /// Dispatcher.InvokeAsync. When connected, it sets the status label, looks up the public IP
        /// into cnCountry.Tag, starts the timer and saves the protocol and server name. When
        /// neither flag is set, it shows the disconnected label, resets the timer and clears the
        /// IP.
        /// </summary>
        private void VpnOnConnectionStateChanged(object sender, Models.Events.ConnectionStateChangedEventArgs e)
        {
            IsConnect = e.IsConnect;
            IsConnecting = e.IsConnecting;
            if (IsConnect)
            {
                Console.WriteLine("IsConnect TRUE");
                this.Dispatcher.InvokeAsync(() =>
                {
                    btnConnect.Tag = "متصل";
                    // The IP lookup is queued as its own dispatcher operation, so the label and
                    // timer update without waiting for the network call.
                    _ = this.Dispatcher.InvokeAsync(async () =>
                    {
                        var ip = await Tools.GetPublicIPAsync();
                        cnCountry.Tag = ip;
                    });

                    timer.Start();

                    // LoadLastServer reads these settings on the next start to restore the
                    // selection.
                    Properties.Settings.Default.LastProtocol = protocol;
                    Properties.Settings.Default.LastServerName = cnCountry.Server.ServerName;
                    Properties.Settings.Default.Save();

                });

            }
            else if (IsConnecting)
            {
                Console.WriteLine("IsConnecting True");
                this.Dispatcher.InvokeAsync(() =>
                {
                    btnConnect.Tag = "در حال اتصال";

                });
            }
            else if (!IsConnect && !IsConnecting)
            {
                Console.WriteLine("IsConnect FALSE IsConnecting FALSE");

                this.Dispatcher.InvokeAsync(() =>
                    {
                        btnConnect.Tag = "نامتصل";
                    }
                );

                ResetTimer();

                this.Dispatcher.InvokeAsync(() =>
                {
                    cnCountry.Tag = "";
                });
            }
        }


        /// <summary>
        /// Stops the current service and sets the disconnected state at once, without waiting for a
        /// state event from the service.
        /// </summary>
        public async Task Disconnect(string selectedProtocol)
        {
            vpn.Disconnect();
            btnConnect.Tag = "نامتصل";
            IsConnect = false;
            IsConnecting = false;



            ResetTimer();
        }

        /// <summary>
        /// Stops counting and shows 00:00:00; the text update is queued on the dispatcher.
        /// </summary>
        private void ResetTimer()
        {
            timer.Stop();
            elapsedTime = TimeSpan.Zero;
            _ = this.Dispatcher.InvokeAsync(() =>
             {
                 txtimer.Text = elapsedTime.ToString(@"hh\:mm\:ss");
             });
        }

        /// <summary>
        /// Checks the saved protocol's radio button and rebuilds its country list, when any server
        /// still offers it.
        /// </summary>
        private void LoadLastServer()
        {
            var lastProtocol = Properties.Settings.Default.LastProtocol;
            var lastServerName = Properties.Settings.Default.LastServerName;

            // The saved protocol must still match some server by the same case-insensitive
            // substring test; otherwise the default selection stays.
            if (!string.IsNullOrEmpty(lastProtocol) && Response.FreeServers.Any(a => a.Protocols.ToLower().Contains(lastProtocol.ToLower())))
            {
                protocol = lastProtocol;
                btnProtocols.Content = protocol;
                var savedRadio = spPanel.Children.OfType<RadioButton>().FirstOrDefault(r => r.Content.ToString() == lastProtocol);
                // Checking the radio runs SelectProtocls_Checked, which rebuilds the list and
                // preselects its first server. The list is then cleared and rebuilt here, so the
                // saved server wins.
                if (savedRadio != null) savedRadio.IsChecked = true;
                List<IGrouping<string, FreeServer>> countries = Response.FreeServers.Where(a => a.Protocols.ToLower().Contains(protocol.ToLower())).GroupBy(a => a.ServerImageName).ToList();

                int foundIndex = 0;
                int groupIndex = 0;

                spCountries.Children.Clear();
                foreach (IGrouping<string, FreeServer> country in countries)
                {
                    var expander = new ccExpander(country);
                    expander.Click += SelectServerForConnect_Click;
                    spCountries.Children.Add(expander);

                    foreach (FreeServer serv in country)
                    {
                        if (lastServerName.ToString() == serv.ServerName)
                        {
                            // If the name occurs in several groups, the later group wins because
                            // the outer loop keeps going; for example, matches in groups 1 and 3
                            // give foundIndex 3.
                            foundIndex = groupIndex;
                            // Leaves only the inner loop; with no match the index stays 0.
                            break;
                        }
                    }
                    groupIndex++;
                }

                // Selects the saved server in the shown group, or else the group's first server.
                var items = ((spCountries.Children[foundIndex] as ccExpander).Content as StackPanel).Children.OfType<ExpenderItem>();
                SetServer(items.FirstOrDefault(item => item.Server.ServerName == lastServerName.ToString()) ?? items.First());
            }
        }
    }
}
