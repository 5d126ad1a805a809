/*
 * Hosts the app's pages in a Frame that starts on WelcomePage and shows the footer only while
 * MainPage, SettingPage or TrainingPage is being navigated to. Closing the window only hides it;
 * the tray icon's Open item shows it again and its Exit item ends the application. Pressing the
 * left button on the window drags it.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using _VelbeVia.Pages;

namespace _VelbeVia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {

        public MainWindow()
        {
            InitializeComponent();

            // Initialize the frame with the welcome page
            Frame.NavigationService.Navigate(new WelcomePage());
            Frame.NavigationService.Navigating += NavigationServiceOnNavigating;
        }

        /// <summary>
        /// Runs before each navigation, so the footer changes before the new page appears; any
        /// other page collapses it.
        /// </summary>
        private void NavigationServiceOnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Content is MainPage || e.Content is SettingPage || e.Content is TrainingPage)
            {
                Tools.VisibilityFooter(Visibility.Visible);
                return;
            }
            Tools.VisibilityFooter(Visibility.Collapsed);

        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }


        /// <summary>
        /// Cancelling after the base call keeps the window object alive, so App.ShowWindow can show
        /// it again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true; // جلوگیری از بسته شدن پنجره
            this.Hide(); // مخفی کردن پنجره
        }


    }
}
