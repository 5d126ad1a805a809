/*
 * Starts a bundled xray process as a local proxy. Any running xray is killed, the given JSON
 * config is written to disk with its first inbound port replaced by a free one, and the system
 * proxy is pointed at that port. Success is judged by traffic rather than by the process starting:
 * output lines trigger a delayed latency test through the proxy, and a positive result sets
 * IsConnect and deletes the config file. Connect waits ten seconds and returns whatever IsConnect
 * holds by then.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace _VelbeVia.Service
{
    public class V2rayService : BaseVpnService
    {

        private string _configPath;
        private int _port;
        /// <summary>
        /// Last latency in milliseconds from MeasurePingThroughProxy, or -1 after a failed test.
        /// </summary>
        private int _delay = -1;

        /// <summary>
        /// configFile is the JSON config text itself; userName and password are not used here.
        /// </summary>
        public override async Task<bool> Connect(string configFile, string userName, string password, string serverName, string protocol)
        {
            IsConnect = false;
            IsConnecting = true;
            ServerValue = serverName;
            ProtocolValue = protocol;
            Process process = null;

            try
            {
                 

                // Ends every process named xray, including ones left by earlier connects, before a
                // new one starts.
                foreach (Process p in Process.GetProcessesByName("xray"))
                {
                    p.Kill();
                }
                // This one port is written into the config, given to the system proxy and used by
                // the latency test, so all three agree.
                _port = Tools.FindOpenPort();
                string fileName = Path.Combine(Tools.AppDirectory, @"Assest\v2ray\xray.exe");
                _configPath = Path.Combine(Tools.AppDirectory, @"Assest\v2ray\config.json");
                File.WriteAllText(_configPath, configFile);
                ReplacePort(_port, _configPath);
                Tools.SetProxy("127.0.0.1:", _port, 1);

                 process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = fileName,
                        Arguments = "run \"" + _configPath + "\"",
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = true
                };

                process.OutputDataReceived += (sender, eventArgs) =>
                {
                    if (!string.IsNullOrWhiteSpace(eventArgs.Data))
                    {
                        Tools.Log("\n" + eventArgs.Data + sender);
                        Console.WriteLine("\n" + eventArgs.Data + sender);
                        // Each output line seen before success schedules its own test, so several
                        // can run at once, and any positive one sets IsConnect.
                        if (!IsConnect)
                        {
                            Task.Run(async () =>
                            {
                                await Task.Delay(3000);
                                _delay =await MeasurePingThroughProxy();
                                if (_delay > 0)
                                {
                                    // IsConnect is set through the dispatcher because this code
                                    // runs on a thread-pool task.
                                    Application.Current.Dispatcher.Invoke(() => IsConnect = true);
                                    // The config file is removed only after a successful test;
                                    // after failures it stays on disk.
                                    File.Delete(_configPath);
                                }
                                else Application.Current.Dispatcher.Invoke(() => IsConnecting = true);
                            });
                        }
                    }
                 
                };

                process.ErrorDataReceived += (sender, eventArgs) =>
                {
                    if (!string.IsNullOrWhiteSpace(eventArgs.Data))
                    {
                        Tools.Log("\nProcess Error : " + eventArgs.Data + sender);
                        Console.WriteLine("\nProcess Error : " + eventArgs.Data + sender);

                    }
                };

                Tools.Log("\nV2RAY START");
                Tools.Log("\nExecutable: " + process.StartInfo.FileName);
                Tools.Log("\nArguments: " + process.StartInfo.Arguments);

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                ProcessId = process.Id;
                Proxy = true;
                // These two WinINet options tell running applications that proxy settings changed
                // and make them reload them.
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
                // Fixed wait: tests scheduled by early output lines have this long to succeed
                // before IsConnect is read.
                await Task.Delay(10000);
            }
            catch (Exception ex)
            {
                Tools.Log("Exception Error: " + ex.Message);
                IsConnect = false;
            }

            return IsConnect;
        }

        /// <summary>
        /// Sets the port of the first inbounds entry only; when inbounds is missing or empty the
        /// file is still rewritten, just reformatted.
        /// </summary>
        private static void ReplacePort(int port, string configPath)
        {
            JObject jsonObj = JObject.Parse(File.ReadAllText(configPath));


            if (jsonObj["inbounds"] != null && jsonObj["inbounds"].HasValues)
            {
                jsonObj["inbounds"][0]["port"] = port;  // مستقیماً مقدار عددی ست می‌شود
            }

            File.WriteAllText(configPath, jsonObj.ToString());

        }

        private async Task<int> MeasurePingThroughProxy()
        {
            IWebProxy proxy = new WebProxy($"http://127.0.0.1:{_port}");
            string testUrl = "https://www.google.com/generate_204";

            try
            {
                // Two requests are timed through the local HTTP proxy, each with a one-second
                // timeout.
                int[] responseTimes = new int[2];

                for (int i = 0; i < 2; i++)
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    await Task.Run(() =>
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(testUrl);
                        request.Proxy = proxy;
                        request.Timeout = 1000;

                        using (var response = request.GetResponse()) { }
                    });

                    stopwatch.Stop();
                    responseTimes[i] = (int)stopwatch.Elapsed.TotalMilliseconds;
                    await Task.Delay(10);
                }

                // The smallest positive time wins; for example 340 and 210 ms give 210. A failure
                // on either request jumps to the catch and yields -1 instead.
                return responseTimes
                    .Where(x => x > 0)
                    .OrderBy(x => x)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Tools.Log("\nError Meassure Ping: " + ex.Message);
                return -1;
            }

        }

    }
}
