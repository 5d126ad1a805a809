/*
 * Shows update details bound through the window's DataContext, opens UpdateLink in Chrome from its
 * button, and for a forced update shuts the application down after the window closes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using _VelbeVia.Models;

namespace _VelbeVia.Windows
{
    public partial class UpdateApplicationWindow
    {
        public WindowsUpdateDetails Update { get; set; }

        public UpdateApplicationWindow(WindowsUpdateDetails update,bool force)
        {
            InitializeComponent();
            Update = update;
            DataContext = this;
            Closed+=OnClosed;
            _force = force;
        }

        private async void OnClosed(object sender, EventArgs e)
        {
            // A forced update cannot be dismissed: closing the window by any means shows a Persian
            // notice, waits five seconds, then ends the application.
            if (_force)
            {
                Application.Current.Dispatcher.InvokeAsync(() => { Tools.MessageBox("برنامه تا چند ثانیه دیگر بسته میشود!"); });
                await Task.Delay(5000);
                Application.Current.Shutdown();
            }
        }

        private void Cbutton_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("chrome.exe", Update.UpdateLink));
            e.Handled = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private readonly bool _force;
    }
}
