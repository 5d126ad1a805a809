/*
 * Static helpers used across the app. They append to a log beside the executable and show prompts
 * on the WPF dispatcher thread. They convert text and keep per-user settings under one HKCU key.
 * They also run helper programs, find ports and the public address, and decrypt configs sent by
 * the server. SavePasswordToRegistry and GetPasswordFromRegistry keep the login under AppKey,
 * SaveFirstTime marks that InstallTapDriver's first run is over, and DeleteSubKey clears all of
 * these at once. RunCommand and GetPublicIPAsync log their failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using _VelbeVia.Models;
using _VelbeVia.Windows;
using Microsoft.Win32;

namespace _VelbeVia
{
    /// <summary>
    /// Shared helpers. It holds no WPF-typed field; only the methods that show something touch
    /// Application or MainWindow.
    /// </summary>
    public static class Tools
    {
        #region Variable
        private const string AppKey = @"Software\VelbeVia";
        private const string ProxyKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// Makes concurrent Log calls in this process write one after another, so they don't
        /// contend for log.txt.
        /// </summary>
        private static readonly object LogLock = new object();

        /// <summary>
        /// Folder of the running executable; the VPN programs sit in Assest\ beside it.
        /// </summary>
        public static string AppDirectory => AppDomain.CurrentDomain.BaseDirectory;
        #endregion

        #region Log
        public static void Log(string message)
        {
            lock (LogLock)
            {
                // Each call opens the file, appends one line (date, time, then the message) and
                // closes it; the file is created on first use.
                File.AppendAllText(Path.Combine(AppDirectory, "log.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        public static void Log(Exception exception)
        {
            // ToString gives the type, the message, the inner exceptions and the stack trace.
            Log(exception.ToString());
        }
        #endregion

        #region Window
        public static void MessageBox(string message)
        {
            // Invoke runs the box on the UI thread and blocks the caller until it is dismissed, so
            // background threads can call this; RtlReading sets right-to-left reading order.
            Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.None,
                    MessageBoxResult.None, MessageBoxOptions.RtlReading);
            });
        }

        public static void UpdateApplication(bool forced)
        {
            // App.Response must be loaded first, because its WindowsUpdateDetails is read without
            // a null check. ShowDialog blocks until the window closes.
            new UpdateApplicationWindow(App.Response.WindowsUpdateDetails, forced).ShowDialog();
        }

        /// <summary>
        /// Shows the server's message, if it sent one, once the caller has finished.
        /// </summary>
        public static async Task ShowDialog()
        {
            var dialog = App.Response?.DialogStatus;
            // A missing response, missing DialogStatus or empty Message all end here, because the
            // ?. chain yields null.
            if (string.IsNullOrEmpty(dialog?.Message))
                return;
            // InvokeAsync lets a caller on any thread await the modal window closing.
            await Application.Current.Dispatcher.InvokeAsync(() => new MessageDialogWindow(dialog).ShowDialog());
        }

        public static void VisibilityFooter(Visibility visibility)
        {
            (Application.Current.MainWindow as MainWindow).ftMain.Visibility = visibility;
        }
        #endregion

        #region Text
        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string CapitalizeFirstLetter(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Only the first character changes, e.g. "ali" gives "Ali"; null or "" come back
            // unchanged.
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// ServerSignal is "low", "medium" or "high" in any case; anything else counts as low.
        /// </summary>
        public static PingState StateConvert(string signal)
        {
            // A null signal stays null after ?. and falls to the default, Low; "HIGH" becomes
            // "high" and gives High.
            switch (signal?.ToLower())
            {
                case "high":
                    return PingState.High;
                case "medium":
                    return PingState.Medium;
                default:
                    return PingState.Low;
            }
        }
        #endregion

        #region Registry
        /// <summary>
        /// The Windows system proxy; ("127.0.0.1:", 0, 0) turns it off.
        /// </summary>
        public static void SetProxy(string address, int port, int enable)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(ProxyKey))
            {
                key.SetValue("ProxyServer", address + port);
                // An int argument is stored as a DWORD, 1 on and 0 off.
                key.SetValue("ProxyEnable", enable);
            }
        }

        public static UserAndPassword GetPasswordFromRegistry()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                var userName = key?.GetValue("UserName") as string;
                var password = key?.GetValue("Password") as string;
                // Null when the key is absent, when either value is absent, or when either is not
                // a string.
                if (userName == null || password == null)
                    return null;
                return new UserAndPassword { UserName = userName, Password = password };
            }
        }

        public static void SavePasswordToRegistry(string userName, string password)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                key.SetValue("UserName", userName);
                key.SetValue("Password", password);
            }
        }

        public static bool DeleteSubKey()
        {
            // With false, a missing key raises no error; the method returns true whenever it does
            // not throw.
            Registry.CurrentUser.DeleteSubKeyTree(AppKey, false);
            return true;
        }

        public static void SaveFirstTime()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                // InstallTapDriver checks only that this value exists, not what it is.
                key.SetValue("FirstTime", 1);
            }
        }

        /// <summary>
        /// The id this machine is registered under. It does not depend on the user, so logout
        /// removes the device that login added.
        /// </summary>
        public static string CurrentId(string user)
        {
            // The user argument is ignored: every account on this machine gets the machine name.
            return Environment.MachineName;
        }
        #endregion

        #region System
        /// <summary>
        /// Runs the TAP installer beside OpenVPN when forced, or on the first run.
        /// </summary>
        public static void InstallTapDriver(bool force)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                // Until SaveFirstTime has written FirstTime, every non-forced call runs the
                // installer again.
                if (!force && key?.GetValue("FirstTime") != null)
                    return;
            }
            RunCommand(Path.Combine(AppDirectory, @"Assest\OpenVpn\tap-windows.exe"), "/S");
        }

        public static void RunCommand(string file, string arguments)
        {
            try
            {
                // UseShellExecute must be false for CreateNoWindow to take effect.
                using (var process = Process.Start(new ProcessStartInfo(file, arguments)
                       {
                           UseShellExecute = false,
                           CreateNoWindow = true,
                           WindowStyle = ProcessWindowStyle.Hidden
                       }))
                {
                    // Blocks the calling thread until the program exits; on the UI thread the
                    // window stops responding meanwhile.
                    process.WaitForExit();
                }
            }
            catch (Exception exception)
            {
                // Errors such as a missing file are logged and swallowed, so the caller cannot
                // tell whether the program ran.
                Log(exception);
                Console.WriteLine(exception.Message);
            }
        }

        public static int FindOpenPort()
        {
            // Port 0 makes the OS choose a free loopback port; the listener is stopped at once,
            // releasing that port number for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static async Task<string> GetPublicIPAsync()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // The service answers with the address as plain text; Trim drops surrounding
                    // whitespace.
                    return (await client.GetStringAsync("https://api.ipify.org")).Trim();
                }
            }
            catch (Exception exception)
            {
                Log(exception);
                Console.WriteLine(exception.Message);
                // Any failure gives an empty string, never null.
                return "";
            }
        }
        #endregion

        /// <summary>
        /// The server sends each config file as Base64 of 16 bytes of IV followed by the AES-CBC
        /// ciphertext, under the SHA-256 of Key.
        /// </summary>
        public static class CryptoHandler
        {
            public const string Key = "YOUR_ENCRYPTION_KEY";

            public static string DecryptThis(string cipherText)
            {
                // Text that is not valid Base64 throws FormatException here.
                var data = Convert.FromBase64String(cipherText);
                using (var sha = SHA256.Create())
                using (var aes = Aes.Create())
                {
                    // SHA-256 yields 32 bytes whatever the text's length, so this is always
                    // AES-256.
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Key));
                    // Aes.Create defaults to CBC mode with PKCS7 padding, matching the format
                    // described above.
                    aes.IV = data.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        // E.g. 64 decoded bytes give a 16-byte IV and 48 bytes of ciphertext,
                        // which become up to 47 bytes of text once the padding is removed. A wrong
                        // key usually surfaces as a CryptographicException from the padding check.
                        var plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
        }
    }
}
