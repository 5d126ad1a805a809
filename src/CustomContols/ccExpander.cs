/*
 * Builds one expandable group per country from a grouping of servers. The header gets a flag image
 * and a row count, and the body is a StackPanel of ExpenderItem rows. Item clicks are re-raised
 * through this control's Click event with the item as sender. OnServer and OffServer keep at most
 * one row marked on, and both assume Content is still the StackPanel built in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using _VelbeVia.Models;
using _VelbeVia.Service;
using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace _VelbeVia.CustomContols
{
    public class ccExpander : Expander
    {
        public static readonly DependencyProperty HeaderExpanderProperty = DependencyProperty.Register(
            "HeaderExpander",
            typeof(ccHeaderExpander),
            typeof(ccExpander), new PropertyMetadata(null));
        public ccHeaderExpander HeaderExpander
        {
            get => (ccHeaderExpander)GetValue(HeaderExpanderProperty); set => SetValue(HeaderExpanderProperty, value);
        }

        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            "IsOn",
            typeof(bool),
            typeof(ccExpander), new PropertyMetadata(false));
        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value);
        }

        static ccExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccExpander), new FrameworkPropertyMetadata(typeof(ccExpander)));
        }

        private BaseVpnService vpn;

        public ccExpander(IGrouping<string, FreeServer> servers)
        {
            Header = Tools.CapitalizeFirstLetter(servers.Key);
            var header = new ccHeaderExpander()
            {
                LocationCount = 0,
                CountryImage = GetImageSourceFromPackUri(FormatCountryName(servers.Key)),
                IsChecked = false
            };

            StackPanel stackPanel = new StackPanel();
            // LocationCount is read for the Uid before it is incremented, so three servers get
            // ex_0, ex_1 and ex_2 and the header count ends at 3. Uids are unique only within one
            // expander.
            foreach (var server in servers)
            {
                // DelayState is the same "1" for every row.
                int delay = 1;
                var item = new ExpenderItem()
                {
                    City = server.ServerName,
                    Country = server.ServerName,
                    PingState = Tools.StateConvert(server.ServerSignal),
                    DelayState = delay.ToString(),
                    Tag = this,
                    Server = server,
                    Uid = $"ex_{header.LocationCount}",
                };
                item.Click += Item_Click;
                header.LocationCount++;
                stackPanel.Children.Add(item);
            }
            HeaderExpander = header;
            Content = stackPanel;
        }

        /// <summary>
        /// Reads an embedded manifest resource, not a pack URI. It takes the first flag resource
        /// name that contains the formatted country, or else the first one ending in "wc.png". If
        /// neither exists the name is null, the resource lookup throws, and null is returned.
        /// </summary>
        private ImageSource GetImageSourceFromPackUri(string country)
        {
            try
            {
                country = App.Countries.FirstOrDefault(e => e.Contains(country)) ??
                          App.Countries.FirstOrDefault(a => a.EndsWith("wc.png"));
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = System.Windows.Application.ResourceAssembly.GetManifestResourceStream(country);
                // OnLoad decodes the whole image at EndInit, so the bitmap does not depend on the
                // stream afterwards.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error loading image: " + e.Message);
                return null;
            }
        }

        public event RoutedEventHandler Click;
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(sender, e);
        }

        /// <summary>
        /// Maps "USA" to a fixed name. Any other name has each space-separated word title-cased and
        /// the words joined with hyphens, so "SOUTH KOREA" becomes "South-Korea".
        /// </summary>
        private string FormatCountryName(string countryName)
        {

            if (countryName == "USA")
            {
                return "United-States-of-America";
            }
            string[] parts = countryName.Split(' ');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(parts[i].ToLower());
            }
            return string.Join("-", parts);
        }


        /// <summary>
        /// Clears the row that is currently on before setting the row whose Uid matches; uid must
        /// be one of the ex_N values given in the constructor.
        /// </summary>
        public void OnServer(string uid)
        {
            IsOn = true;
            var stackPanel = (Content as StackPanel);

            var itemList = stackPanel.Children.OfType<ExpenderItem>();
            if (itemList.Any(a => a.IsOn))
                itemList.FirstOrDefault(a => a.IsOn).IsOn = false;
            itemList.FirstOrDefault(a => a.Uid == uid).IsOn = true;
        }

        /// <summary>
        /// Turns the group off along with its row that is on; with no row on, only IsOn changes.
        /// </summary>
        public void OffServer()
        {
            IsOn = false;
            var stackPanel = (Content as StackPanel);

            var itemList = stackPanel.Children.OfType<ExpenderItem>();
            if (itemList.Any(a => a.IsOn))
                itemList.FirstOrDefault(a => a.IsOn).IsOn = false;
        }
    }
}
