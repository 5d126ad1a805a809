/*
 * Displays a given LoginViewModel; its button goes back one journal entry.
 */
using _VelbeVia.Models;
using System.Windows;
using System.Windows.Controls;



namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for UserInfoPage.xaml
    /// </summary>
    public partial class UserInfoPage : Page
    {
        public LoginViewModel Model { get; set; }
        public UserInfoPage(LoginViewModel model)
        {
            InitializeComponent();
            Model=model;
            // Model is set first so the bindings see it at once; the page raises no change
            // notifications, so a later Model assignment is not pushed to the view.
            DataContext = this;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
