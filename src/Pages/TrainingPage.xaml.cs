/*
 * Fills the question panel from App.Faqs each time the page loads, adding one Control per entry
 * with the question in Tag and the answer in Uid.
 */
using _VelbeVia.CustomContols;
using _VelbeVia.Service;
using System.Windows;
using System.Windows.Controls;

namespace _VelbeVia.Pages
{
    /// <summary>
    /// Interaction logic for TrainingPage.xaml
    /// </summary>
    public partial class TrainingPage : Page
    {
        readonly ApiService _service = new ApiService();

        public TrainingPage()
        {
            InitializeComponent();
        }

        private async void TrainingPage_OnLoaded(object sender, RoutedEventArgs e)
        {


            // Cleared first so loading the page again does not append the same entries twice.
            spQuestaion.Children.Clear();
            
            foreach (var item in App.Faqs)
            {
                System.Console.WriteLine(item.Value);
                    spQuestaion.Children.Add(new Control
                    {
                        Tag =item.Value.question,
                        Uid =item.Value.answer
                    });
            }
        }
    }
}
