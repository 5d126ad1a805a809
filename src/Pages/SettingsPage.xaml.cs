using System.Windows.Controls;
 

namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for SettingPage.xaml
    /// </summary>
    public partial class SettingPage : Page
    {
        /// <summary>
        /// No logic of its own; a new instance is created after each successful login.
        /// </summary>
        public SettingPage()
        {
            InitializeComponent();

        }
    }
}
