/*
 * Runs the single-instance startup of the WPF application and loads its remote configuration.
 * OnStartup takes a named mutex, hands off to a running copy if one exists, creates the tray icon,
 * raises Startup through the base call, and then quits unless the process runs as administrator.
 * RetryFetch awaits the app data and then the server list and stores them in static fields. It may
 * start an update once, and CheckAS then enables login on the LoginPage shown in the main window.
 * Most shared state lives in public static fields, and OnExit releases the mutex only when this
 * instance holds it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using _VelbeVia.Models;
using _VelbeVia.Pages;
using _VelbeVia.Service;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace _VelbeVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Name of the system-wide mutex; a second process that opens the same name finds it
        /// already exists and exits.
        /// </summary>
        private const string MutexName = "AppVelbeVia";
        private readonly DataService _data = new DataService();
        /// <summary>
        /// Times the span from App_OnStartup to the end of both fetches in RetryFetch.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly Assembly assembly;
        /// <summary>
        /// Set after the first version mismatch, so the update check and the support-link update
        /// run at most once for this App instance.
        /// </summary>
        private bool _oneTimeShow;
        /// <summary>
        /// Tray icon created in CreateNotifyIcon; it keeps the app reachable after the main window
        /// hides on close.
        /// </summary>
        private NotifyIcon notifyIcon;

        public App()
        {
            // The Exit event also goes to the private OnExit handler, which disposes the tray
            // icon.
            Exit += OnExit;
            assembly = Assembly.GetExecutingAssembly();
            // Collects every embedded resource name that contains "flag"; ccExpander picks a
            // country's flag image from this list by substring match.
            Countries = assembly.GetManifestResourceNames().Where(e => e.Contains("flag")).ToList();
        }
        public static List<string> Countries { get; set; }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        public void StartTimer()
        {
            _stopwatch.Restart();
            Console.WriteLine("Timer started.");
        }

        public void StopTimer()
        {
            _stopwatch.Stop();
            Console.WriteLine($"Elapsed time: {_stopwatch.ElapsedMilliseconds} ms");
        }
        /// <summary>
        /// Folder holding the running executable, taken from the path of the process main module.
        /// </summary>
        public static string ApplicationPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        /// <summary>
        /// Set by CheckAS: IsCompletedApp when Response is non-null, IsCompletedServer when Servers
        /// is non-null.
        /// </summary>
        public static bool IsCompletedApp;
        public static bool IsCompletedServer;
        public static string Days;
        public static string UserName;
        public static string Password;
        public static Uri SupportId;

        public static MainPage MainPage;
        public static SettingPage SettingPage;
        public static TrainingPage TrainingPage;
        public static ServerResponse Response;
        public static FilesViewModel Servers;
        /// <summary>
        /// Held from OnStartup until OnExit; null when this process did not create the mutex.
        /// </summary>
        private static Mutex mutex;
        public static Dictionary<string, OriginalItem> Faqs;

        /// <summary>
        /// Any exception, including one from either fetch, ends the method without calling CheckAS,
        /// so the login page's CanLogin is never set; the exception is logged and shown.
        /// </summary>
        public async void RetryFetch()
        {
            // FetchApp completes before Servers is requested, so the time logged by StopTimer
            // covers both calls in sequence.
            try
            {
                Response = await _data.FetchApp();
                Servers = await _data.Servers();
                StopTimer();
                Console.WriteLine("LOGIN : RetryFetch Response : " + Response?.ToString());
                Console.WriteLine("LOGIN : RetryFetch Servers : " + Servers?.ToString());

                // Compares the versions as strings, so any difference triggers the update path,
                // not only a newer server version; for example "1.2" against "1.10" differs and
                // triggers it. An empty value on either side skips it.
                if (!string.IsNullOrEmpty(Response.WindowsUpdateDetails.UpdateVersion) && !string.IsNullOrEmpty(Tools.GetVersion()) &&
                    Response.WindowsUpdateDetails.UpdateVersion != Tools.GetVersion() &&
                    _oneTimeShow == false)

                {
                    Console.WriteLine("LOGIN : RetryFetch version : " + Tools.GetVersion());
                    Console.WriteLine("LOGIN : Server version : " + Response.WindowsUpdateDetails.UpdateVersion);

                    Tools.Log("Current Version: " + Tools.GetVersion());


                    // bool.TryParse accepts only "true" or "false" in any letter case; a value
                    // such as "1" is logged instead of starting an update.
                    if (bool.TryParse(Response.WindowsUpdateDetails.ForcedUpdate, out bool forcedUpdate))
                    {
                        Tools.UpdateApplication(forcedUpdate);
                    }
                    else
                    {
                        Console.WriteLine("LOGIN : RetryFetch ForcedUpdate : " + Response.WindowsUpdateDetails.ForcedUpdate);
                        Tools.Log("Invalid value for ForcedUpdate: " + Response.WindowsUpdateDetails.ForcedUpdate);
                    }
                    // Set whether or not the flag parsed, so a later call never repeats this
                    // branch.
                    _oneTimeShow = true;


                    if (Current?.MainWindow is MainWindow mainWindow)
                    {

                        Console.WriteLine("LOGIN : RetryFetch current");


                        // Invoke runs the page update on the UI thread and blocks until it
                        // finishes, whichever thread the await resumed on.
                        Current.Dispatcher.Invoke(() => {
                            // The support link is rewritten only while LoginPage is the frame
                            // content and a support id was returned; otherwise a log line is
                            // written.
                            if (mainWindow.Frame.Content is LoginPage loginPage && !string.IsNullOrEmpty(Response.TelegramSupportId))
                            {
                                loginPage.link.NavigateUri =
                                    new Uri("https://t.me/" + Response.TelegramSupportId, UriKind.Absolute);
                            }
                            else
                            {
                                Tools.Log("Invalid TelegramSupportId.");
                            }
                        });

                    }
                    else
                    {
                        Tools.Log("Application.Current or MainWindow is null.");
                    }

                }
                // Reached after both fetches succeed, with or without the update branch.
                CheckAS();
            }
            catch (Exception exception)
            {
                Tools.Log(exception);
                Console.WriteLine("LOGIN : RetryFetch error : " + exception.Message);
                Tools.MessageBox("خطا در اتصال!");
            }
        }

        /// <summary>
        /// Records which fetches produced data and copies the FAQ dictionary. Login is enabled only
        /// when both results exist and LoginPage is the page currently shown. Response must be
        /// non-null when this is called, because its faq is read before the checks.
        /// </summary>
        public static void CheckAS()
        {
            IsCompletedServer = Servers != null;
            IsCompletedApp = Response != null;
            Faqs = Response.faq;
            if (IsCompletedServer && IsCompletedApp)
            {
                if (Current?.MainWindow is MainWindow mainWindow)
                {
                    if (mainWindow.Frame.Content is LoginPage loginPage)
                    {
                        loginPage.CanLogin = true;
                    }
                }
            }
        }

        /// <summary>
        /// Setting Handled keeps the application running after an exception raised on the UI
        /// dispatcher; the exception is logged and the same connection-error message as in
        /// RetryFetch is shown.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Tools.Log(e.Exception);
            Tools.MessageBox("خطا در اتصال!");
            e.Handled = true;
        }

        /// <summary>
        /// RetryFetch is async void and is not awaited, so this handler returns at RetryFetch's
        /// first await; its errors are handled inside it.
        /// </summary>
        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            StartTimer();
            Tools.SetProxy("127.0.0.1:", 0, 0);


            Console.WriteLine("LOGIN : App_OnStartup");
            RetryFetch();
          
        }



        /// <summary>
        /// The tray menu's Open item and a double click both call ShowWindow; the Exit item calls
        /// the private OnExit handler.
        /// </summary>
        private void CreateNotifyIcon()
        {
            notifyIcon = new NotifyIcon();

            // Pack path must match the assembly name VelbeVia and the resource logoF.ico.
            Uri iconUri = new Uri("pack://application:,,,/VelbeVia;component/logoF.ico", UriKind.Absolute);
            // GetResourceStream reads the icon from the assembly's resources through the pack URI
            // above.
            System.IO.Stream iconStream = GetResourceStream(iconUri).Stream;
            notifyIcon.Icon = new System.Drawing.Icon(iconStream);

            notifyIcon.Visible = true;
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.MenuItems.Add("Open", ShowWindow);
            contextMenu.MenuItems.Add("Exit", OnExit);
            notifyIcon.ContextMenu = contextMenu;
            notifyIcon.DoubleClick += (s, e) => ShowWindow(s, e);
        }

        /// <summary>
        /// Brings back the main window that OnClosing hid.
        /// </summary>
        private void ShowWindow(object sender, EventArgs e)
        {
            Current.MainWindow.Show();
            Current.MainWindow.Activate(); // شما می‌توانید از Activate برای فعال کردن پنجره استفاده کنید
        }

        /// <summary>
        /// Serves both the tray Exit item and the application Exit event; Shutdown runs before the
        /// icon is disposed.
        /// </summary>
        private void OnExit(object sender, EventArgs e)
        {
            Current.Shutdown(); // بستن برنامه
            notifyIcon?.Dispose();
        }

        /// <summary>
        /// Order matters here. The mutex check comes first, so a second copy quits before it
        /// creates a tray icon. base.OnStartup raises the Startup event before the administrator
        /// check, so Startup handlers have already run when a non-admin run shuts down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // ایجاد یا دریافت موتکس
            bool createdNew;
            // true requests initial ownership; createdNew reports whether this call created the
            // named mutex.
            mutex = new Mutex(true, MutexName, out createdNew);

            if (!createdNew)
            {
                // This instance does not own the mutex, so OnExit has none to release.
                mutex.Close();
                mutex = null;
                // فعال کردن پنجره اولیه
                ActivateExistingWindow();
                // بستن نسخه جدید
                Current.Shutdown();
                return;
            }
            CreateNotifyIcon();
            // ادامه راه‌اندازی نرم‌افزار
            base.OnStartup(e);

            if (!IsRunningAsAdmin())
            {
                // نرم‌افزار به عنوان ادمین اجرا نشده است
                Tools.Log("Not running as admin.");
                if (MessageBox.Show($"نرم افزار برای اجرا نیاز به دسترسی ادمین دارد، " +
                                    $"برای مشاهده آموزش روی OK کلیک کنید", "Run as administrator",
                        MessageBoxButton.OKCancel, MessageBoxImage.None, MessageBoxResult.None,
                        System.Windows.MessageBoxOptions.RtlReading) == MessageBoxResult.OK)
                {
                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Run as administrator - Amozesh.mp4");
                    // Opens the tutorial video next to the executable through the shell.
                    Process.Start("explorer.exe", path);
                }
                // Either button shuts the application down.
                Current.Shutdown();

            }


        }

        /// <summary>
        /// Checks the current Windows identity for membership in the built-in Administrators role.
        /// </summary>
        private bool IsRunningAsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// Runs on every shutdown, including the exit of a second instance, so the mutex is
        /// released only when this process owns it.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {


            // رها کردن موتکس
            Tools.SetProxy("127.0.0.1:", 0, 0);

            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }


            base.OnExit(e);
        }

        /// <summary>
        /// Finds another process with the same name and a different id and brings its main window
        /// forward. A zero handle, as for a process with no visible main window, skips activation,
        /// and nothing happens when no other process is found.
        /// </summary>
        private void ActivateExistingWindow()
        {
            // دسترسی به فرآیند فعلی
            Process current = Process.GetCurrentProcess();
            // جستجو برای نمونه‌های دیگر این برنامه
            Process process = Process.GetProcessesByName(current.ProcessName)
                .FirstOrDefault(p => p.Id != current.Id);

            if (process != null)
            {
                // دسترسی به هندل پنجره فرآیند اولیه
                IntPtr handle = process.MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    // فعال کردن پنجره
                    SetForegroundWindow(handle);
                }
            }
        }
    }
}
