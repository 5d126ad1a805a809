using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace _VelbeVia.Service
{
    public class WarpService : BaseVpnService
    {
         

 
        
        
        /// <summary>
        /// configFile is passed as the executable's command-line arguments; userName and password
        /// are not used.
        /// </summary>
        public override async Task<bool> Connect(string configFile,string userName,string password, string serverName, string protocol)
        {
            IsConnect = false;
            IsConnecting = true;
            ServerValue = serverName;
            ProtocolValue = protocol;

            int port = Tools.FindOpenPort();

            string proxyAddress = "127.0.0.1:";
            if (configFile == "--cfon")
            {
                configFile = configFile + " --country " + GetCfonRandomCountry();
                proxyAddress = "socks=127.0.0.1:";
            }
            configFile = configFile + " --scan --bind 127.0.0.1:" + port;

            try
            {

                string warpPath = Path.Combine(Tools.AppDirectory, @"Assest\Warp\warp-plus.exe");
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = warpPath,
                        Arguments = configFile,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };

                Tools.Log("\nWARP START");

                Tools.Log("\nExecutable: " + process.StartInfo.FileName);
                Tools.Log("\nArguments: " + process.StartInfo.Arguments);

                process.OutputDataReceived += (sender, eventArgs) =>
                {
                    if (!string.IsNullOrEmpty(eventArgs.Data))
                    {
                        Tools.Log("\n" + eventArgs.Data);

                        if (eventArgs.Data.Contains("address=127.0.0.1"))
                        {
                            Tools.Log("\nCONNECTED");
                            Tools.SetProxy(proxyAddress, port, 1);
                            IsConnect = true;
                        }
                    }
                };

                process.ErrorDataReceived += (sender, args) =>
                {
                    if (!string.IsNullOrEmpty(args.Data))
                    {
                        Tools.Log("\nERROR: " + args.Data);

                    }
                     
                };



                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                ProcessId = process.Id;
                Proxy = true;

                // Returns when the process exits or after five seconds, whichever comes first,
                // without blocking the UI thread; a later matching line can still set IsConnect
                // after this returns.
                await Task.Run(() => process.WaitForExit(5000)); // منتظر بمونیم ولی UI رو قفل نمی‌کنه

            }
            catch (Exception ex)
            {
                // ProcessId is reset so no stale id is left when starting fails.
                ProcessId = 0;
                Tools.Log("\nWARP EXCEPTION: " + ex.Message);

                IsConnect = false;
            }
            return IsConnect;
        }


        /// <summary>
        /// Picks one of 31 country codes uniformly, making a new Random on each call.
        /// </summary>
        public static string GetCfonRandomCountry()
        {
            string[] values = { "AT", "AU", "BE", "BG", "CA", "CH", "CZ", "DE", "DK", "EE", "ES", "FI", "FR", "GB",
        "HR", "HU", "IE", "IN", "IT", "JP", "LV", "NL", "NO", "PL", "PT", "RO", "RS", "SE", "SG", "SK", "US" };

            Random random = new Random();
            int index = random.Next(values.Length);
            return values[index];
        }


    }
}
