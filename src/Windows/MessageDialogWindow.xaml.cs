/*
 * Shows a dialog described by a CustomDialogStatus, bound through the window itself as
 * DataContext, with an optional button that opens ButtonLink in Chrome.
 */
using System.Diagnostics;
using System.Windows;
using _VelbeVia.Models;

namespace _VelbeVia.Windows
{
    public partial class MessageDialogWindow
    {
        public MessageDialogWindow(CustomDialogStatus dialog)
        {
            InitializeComponent();
            DialogStatus = dialog;
            DataContext = this;
            // Only an empty ButtonText hides the button; a null one leaves it visible.
            if (dialog.ButtonText == "")
            {
                cbutton.Visibility=Visibility.Collapsed;
            }
        }
        public CustomDialogStatus DialogStatus { get; set; }

        private void Cbutton_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("chrome.exe", DialogStatus.ButtonLink));
            e.Handled = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
