/*
 * Handles the device-limit case in one click. DELDEVICE runs first, and NEWDEVICE runs only after
 * it reports SUCCESS. Next is left true only when both calls ran. The window closes after every
 * attempt, whether it worked, failed or threw, so the caller reads Next to learn the outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using _VelbeVia.Models;
using _VelbeVia.Service;

namespace _VelbeVia
{
    /// <summary>
    /// Lets the user free a device slot: the picked device is removed and this one is added in
    /// its place.
    /// </summary>
    public partial class RemoveDeviceWindow : Window
    {
        private readonly ApiService _service = new ApiService();
        private readonly string _userName;

        public RemoveDeviceWindow(List<string> devices, string userName)
        {
            InitializeComponent();
            _userName = userName;
            lstDevices.ItemsSource = devices;
        }

        /// <summary>
        /// The AUTH parameters, sent again with NEWDEVICE.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
        public bool Next { get; set; }

        private async void Remove_Click(object sender, RoutedEventArgs e)
        {
            // With nothing picked the click does nothing, and the window stays open.
            if (!(lstDevices.SelectedItem is string device))
                return;
            // Blocks a second click from starting another request during the awaits; the button is
            // never re-enabled, since the window closes afterwards.
            btnRemove.IsEnabled = false;
            try
            {
                var remove = await _service.GetAsync<ResultRemoveViewModel>("DELDEVICE", new Dictionary<string, string>
                {
                    ["user"] = _userName,
                    ["device"] = device
                });
                if (remove.Status == "SUCCESS")
                {
                    // Parameters must be set before the click. Copying a null dictionary throws,
                    // and so does the initializer's Add when Parameters already holds a "device"
                    // key. Either error is caught below, so Next stays false. The NEWDEVICE Status
                    // is not read.
                    await _service.GetAsync<ResultAddDeviceViewModel>("NEWDEVICE",
                        new Dictionary<string, string>(Parameters) { { "device", Tools.CurrentId(_userName) } });
                    Next = true;
                }
            }
            catch (Exception exception)
            {
                // Any network or reply error ends here, and the window still closes with Next
                // false.
                Tools.Log(exception);
            }
            Close();
        }
    }
}
