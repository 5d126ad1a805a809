using System.Windows;
using System.Windows.Controls;

namespace _VelbeVia
{
    /// <summary>
    /// Interaction logic for usFooter.xaml
    /// </summary>
    public partial class usFooter : UserControl
    {
        public usFooter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each button shows its page, built after login, in the main window's frame.
        /// </summary>
        private void Page_Checked(object sender, RoutedEventArgs e)
        {
            var frame = (Application.Current.MainWindow as MainWindow).Frame;
            if (sender == Home)
            {
                frame.Navigate(App.MainPage);
            }
            else if (sender == Setting)
            {
                frame.Navigate(App.SettingPage);
            }
            else
            {
                frame.Navigate(App.TrainingPage);
            }
        }
    }
}
