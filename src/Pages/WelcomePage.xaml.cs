/*
 * Start page that sends the user to the login page, either on a button click or on load when
 * Tools.GetPasswordFromRegistry returns a value. The load case navigates through the main window's
 * frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
        }

        private void NavigateLogin_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new LoginPage());
        }

        private void WelcomePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A null result leaves the user on this page.
            var pass = Tools.GetPasswordFromRegistry();

            if (pass != null)
            {
                var frame = (Application.Current.MainWindow as MainWindow).Frame;

                frame.NavigationService.Navigate(new LoginPage());
            }
        }
    }

}
