/*
 * Runs the sign-in flow. The page binds to itself, and CanLogin is true only once both App
 * readiness flags are set; a click sends the trimmed credentials to the AUTH endpoint. A
 * successful, unexpired account then goes through a device check, which either finds this machine
 * already listed, registers it while slots remain, or asks the user in a modal window to remove
 * one. Only when that check passes does the finally block save credentials, set app-wide state and
 * build the main, settings and training pages; otherwise the page is refreshed.
 */
using _VelbeVia.Models;
using _VelbeVia.Service;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        #region Variable
        private bool _canLogin;
        private string _loginButtonText = "دریافت اطلاعات";
        private readonly ApiService _service = new ApiService();
        /// <summary>
        /// Replaced by the AUTH response in Login_Click; the finally block reads RemainingDays from
        /// it and hands it to MainPage.
        /// </summary>
        private LoginViewModel _model = new LoginViewModel();

        #endregion

        #region Constructor
        public LoginPage()
        {

            InitializeComponent();
            // Binding to the page itself is what lets CanLogin and LoginButtonText changes reach
            // the XAML through PropertyChanged.
            DataContext = this;
            CanLogin = App.IsCompletedApp && App.IsCompletedServer;
           
            // Fills both boxes from credentials stored by an earlier successful login; nothing is
            // filled when none are stored.
            UserAndPassword saved = Tools.GetPasswordFromRegistry();
            if (saved != null)
            {
                txtPassword.Text = saved.Password;
                txtUserName.Text = saved.UserName;
            }
        }
        #endregion

        #region Properties
        public bool CanLogin
        {
            get => _canLogin;
            set
            {
                _canLogin = value;
                OnPropertyChanged(nameof(CanLogin));
                // The caption follows CanLogin, so every assignment, including the temporary false
                // during a login, also switches the button text between its two captions.
                LoginButtonText = value ? "ورود" : "دریافت اطلاعات";
            }
        }
        public string LoginButtonText
        {
            get => _loginButtonText;
            set
            {
                _loginButtonText = value;
                OnPropertyChanged(nameof(LoginButtonText));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Method
        /// <summary>
        /// async void because it is an event handler; exceptions in the try are logged and shown,
        /// and the finally always runs.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            bool next = false;
            Console.WriteLine("LOGIN : LOGIN CLICK");
            try
            {
                // Set to false first so a second click cannot start another request while this one
                // is awaited.
                CanLogin = false;
                if (App.IsCompletedApp && App.IsCompletedServer)
                {
                    var parameters = new Dictionary<string, string>
                    {
                        {"user", txtUserName.Text.Trim()},
                        {"pass", txtPassword.Text.Trim()}
                    };
                    _model = await _service.GetAsync<LoginViewModel>("AUTH", parameters);
                    // Any status other than AUTHENTICATE_ERROR reaches the inner check, where
                    // anything but SUCCESS, or an expired account, shows the expiry message.
                    if (_model.Status != "AUTHENTICATE_ERROR")
                    {
                        if (_model.Status == "SUCCESS" && _model.IsExpired == false)
                        {
                            // Devices is one string of ids joined by &&; for example "A&&B&&"
                            // gives [A, B], and the empty part after the last separator is
                            // dropped.
                            List<string> devices = _model.Devices.Split(new[] { "&&" }, StringSplitOptions.RemoveEmptyEntries)
                                .ToList();
                            // Continues when this machine's id for the user is already listed and
                            // RemainingDevices is not negative; a listed device with -1 remaining
                            // falls through to the remove-device window.
                            if (devices.Any(a => a == Tools.CurrentId(parameters["user"])) && _model.RemainingDevices >= 0)
                            {
                                next = true;
                            }
                            else if (_model.RemainingDevices > 0)
                            {
                                // Sends a copy of parameters with a device entry added, so
                                // parameters itself keeps only user and pass; the response is not
                                // inspected.
                                await _service.GetAsync<ResultAddDeviceViewModel>("NEWDEVICE",
                                    new Dictionary<string, string>(parameters)
                                        { { "device", Tools.CurrentId(parameters["user"]) } });
                                next = true;
                            }
                            else
                            {
                                // No free slot: the modal window gets the listed devices and
                                // credentials, and its Next flag after closing decides whether
                                // login continues.
                                var window = new RemoveDeviceWindow(devices, txtUserName.Text.Trim())
                                {
                                    Parameters = parameters
                                };
                                window.ShowDialog();
                                next = window.Next;
                                if (!next)
                                {
                                    Tools.MessageBox("مجدد تلاش کنید");
                                }
                            }
                        }
                        else
                        {
                            Tools.MessageBox("اعتبار شما پایان یافته");
                        }
                    }
                    else
                    {
                        Tools.MessageBox("کاربری یافت نشده است");
                    }
                }
                else
                {
                    Tools.MessageBox("...اینترنت خود را بررسی کنید ,کمی منتظر بمانید");
                }

            }
            catch(Exception exception)
            {
                Tools.Log(exception);
                Tools.MessageBox("خطا در ورود!");
            }
            finally
            {
                // Re-reads the readiness flags rather than restoring true, because they are
                // App-wide values read again after the await.
                CanLogin = App.IsCompletedApp && App.IsCompletedServer;

                if (!next)
                {
                    NavigationService.Refresh();
                }
                else
                {
                    // The untrimmed box text is stored here, while the request was sent with
                    // trimmed values.
                    App.UserName = txtUserName.Text;
                    App.Password = txtPassword.Text;
                    Tools.SavePasswordToRegistry(txtUserName.Text, txtPassword.Text);
                    Tools.InstallTapDriver(false);
                    Tools.SaveFirstTime();
                    App.Days = _model.RemainingDays.ToString();
                    // MainPage receives the AUTH model; all three pages are created again on each
                    // successful login before the Home toggle in ftMain is checked.
                    App.MainPage = new MainPage(_model);
                    App.SettingPage = new SettingPage();
                    App.TrainingPage = new TrainingPage();
                      
                    (System.Windows.Application.Current.MainWindow as MainWindow).ftMain.Home.IsChecked = true;
                 }

                next = false;
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Unlike the about page, this link is opened by starting chrome.exe with the URI as
            // its argument.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chrome.exe", e.Uri.ToString()));
            e.Handled = true;
        }


        #endregion
    }
}
