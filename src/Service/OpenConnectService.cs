/*
 * Connects through the bundled openconnect executable by launching it with the given arguments and
 * reading its console. Output lines mark the link as up or answer a certificate prompt.
 * Error-stream lines carry the credential prompts, answered through standard input, and the login
 * failures that clear the state flags. Connect returns once the process exits or five seconds
 * pass, with whatever IsConnect holds then; later changes still arrive through
 * ConnectionStateChanged.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace _VelbeVia.Service
{
    public class OpenConnectService : BaseVpnService
    {
        public override async Task<bool> Connect(string configFile, string userName, string password,
            string serverName,
            string protocol)
        {
            this.IsConnect = false;
            this.IsConnecting = true;
            ServerValue = serverName;
            // Taken as given; Close later uses it to choose between RAS teardown, ipconfig renew,
            // or neither.
            ProtocolValue = protocol;

            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;

                // The configFile value becomes the whole command line, not a file path.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "\"" + path + $"/Assest/OpenConnect/openconnect.exe\"",
                        Arguments = configFile,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    },
                };

                process.OutputDataReceived += (sender, args) =>
                {
                    // Runs on a reader thread, not the dispatcher, so IsConnect and its event can
                    // fire off the UI thread here.
                    if (string.IsNullOrEmpty(args.Data))
                        return;

                    Tools.Log("\nCisco : " + args.Data);
                    Console.WriteLine("cisco : " + args.Data);

                    if (args.Data.Contains("Using TAP-Windows device"))
                        this.IsConnect = true;

                    // A certificate that cannot be verified is refused, so openconnect stops there.
                    if (args.Data.Contains("Server certificate verify failed: signer not found"))
                    {
                        process.StandardInput.WriteLine("no");
                    }
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    // Logs before the null check, so the end-of-stream null line is logged too.
                    Tools.Log("\nCisco ERROR : " + args.Data);

                    if (!string.IsNullOrEmpty(args.Data))
                    {
                        Console.WriteLine("Cisco ERROR : " + args.Data);
                        // Invoke blocks this reader thread until the UI thread has handled the
                        // line, so prompts are answered in the order they arrive.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (args.Data.Contains("Password:Login failed"))
                                this.IsConnect = false;
                            else if (args.Data.Contains("Cookie was rejected by server"))
                            {
                                this.IsConnect = false;
                                this.IsConnecting = false;
                            }
                            else if (args.Data.Contains("Failed to complete authentication"))
                            {
                                this.IsConnect = false;
                                this.IsConnecting = false;
                            }
                            else if (args.Data.Contains("Please enter your password"))
                            {
                                process.StandardInput.WriteLine(password);
                            }

                            // A separate if rather than else-if, so the username prompt is checked
                            // even on a line that matched an earlier case.
                            if (args.Data.Contains("Please enter your username"))
                            {
                                process.StandardInput.WriteLine(userName);
                            }
                        });
                    }
                };

                Tools.Log("\n OPENCONNECT START");
                Tools.Log("\nExecutable: " + process.StartInfo.FileName);
                Console.WriteLine("\nExecutable: " + process.StartInfo.FileName);
                Tools.Log("\nArguments: " + process.StartInfo.Arguments);
                Console.WriteLine("\nArguments: " + process.StartInfo.Arguments);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Each WriteLine to standard input is flushed at once, so a prompt gets its answer
                // without waiting for a buffer to fill.
                process.StandardInput.AutoFlush = true;
                this.ProcessId = process.Id;

                await Task.Run(() => { process.WaitForExit(5000); });

                return this.IsConnect;
            }
            catch (Exception error)
            {
                this.ProcessId = 0;
                Tools.Log("\nCisco : " + error.Message);
                this.IsConnect = false;

                return false;
            }
        }
    }
}
