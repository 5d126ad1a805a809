/*
 * Connects through the bundled OpenVPN executable: it writes the credentials and profile into its
 * folder, starts the process with those files, and parses its output. Marker lines set IsConnect,
 * an authentication failure shows a message, and a missing TAP adapter triggers a driver install.
 * After the process exits or five seconds pass, both files are deleted and the current IsConnect
 * is returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace _VelbeVia.Service
{
    public class OpenVpnService : BaseVpnService
    {
        public override async Task<bool> Connect(string configFile, string userName, string password,
            string serverName, string protocol)
        {
            this.IsConnect = false;
            this.IsConnecting = true;
            ServerValue = serverName;
            ProtocolValue = protocol;
            // Overrides the argument so Close always treats this service as OpenVPN and runs
            // ipconfig /renew on disconnect.
            ProtocolValue = "openvpn";

            try
            {
                //PUT PASSWORD AND CONFIG
                var passPath = Path.Combine(Tools.AppDirectory, "Assest\\OpenVpn\\auth.txt");
                var configPath = Path.Combine(Tools.AppDirectory, "Assest\\OpenVpn\\profile.ovpn");
                // The auth file holds the username on the first line and the password on the
                // second, the layout --auth-user-pass reads.
                File.WriteAllText(passPath, userName + "\n" + password);
                File.WriteAllText(configPath, configFile);

                //PUT vpn.exe PATH 
                var vpnPath = Path.Combine(Tools.AppDirectory, "Assest\\OpenVpn\\openvpn.exe");

                // Caps connection retries at 10, and both paths are quoted so a folder containing
                // spaces stays one argument.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = vpnPath,
                        Arguments =
                            $"--connect-retry-max 10 --config \"{configPath}\" --auth-user-pass \"{passPath}\"",

                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    },
                };

                Tools.Log("OPENVPN START");
                Tools.Log("Executable: " + process.StartInfo.FileName);
                Tools.Log("Arguments: " + process.StartInfo.Arguments);

                process.OutputDataReceived += (sender, eventArgs) =>
                {
                    if (string.IsNullOrEmpty(eventArgs.Data))
                        return;
                    Tools.Log("\n" + eventArgs.Data);

                    // Any of these three markers counts as connected, and each matching line sets
                    // the flag again.
                    if (eventArgs.Data.Contains("PUSH: Received control message") ||
                        eventArgs.Data.Contains("TEST ROUTES") || eventArgs.Data.Contains("Sequence"))
                    {
                        Tools.Log("CONNECTED");
                        this.IsConnect = true;
                    }

                    // Clears the flag and shows a Persian error message box.
                    if (eventArgs.Data.Contains("auth-failure") || eventArgs.Data.Contains("AUTH_FAILED"))
                    {
                        this.IsConnect = false;
                        Tools.Log("ERROR: Authentication failed");
                        Tools.MessageBox("خطا در احراز هویت!");
                    }
                    
                    // A generic fatal-error line also lands here, so any fatal exit starts a TAP
                    // driver install.
                    if (eventArgs.Data.Contains("There are no TAP-Windows") ||
                        eventArgs.Data.Contains("All tap-windows6 adapters") ||
                        eventArgs.Data.Contains("Exiting due to fatal error"))
                    {
                        this.IsConnect = false;
                        Tools.Log("OPENVPN ERROR: TAP IS NOT INSTALLED");
                        Tools.InstallTapDriver(true);
                    }
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    // Error lines are only logged, so stderr never changes the connection state.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (!string.IsNullOrWhiteSpace(args.Data))
                            Tools.Log("OPENVPN ERROR: " + args.Data);
                    });
                };

                // The handlers are attached before Start and reading begins after it, which
                // BeginOutputReadLine requires.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                this.ProcessId = process.Id;

                // Runs the blocking wait on the thread pool; its result is ignored, so the method
                // goes on after five seconds whether or not OpenVPN has exited.
                await Task.Run(() => { return process.WaitForExit(5000); });
                // OpenVPN read both files when it started, so the password and the config are not
                // left in the application folder.
                File.Delete(passPath);
                File.Delete(configPath);
            }
            catch (Exception error)
            {
                ProcessId = 0;
                Tools.Log("OPENVPN EXCEPTION: " + error.Message);
                IsConnect = false;
            }

            return IsConnect;
        }
    }
}
