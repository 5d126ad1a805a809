/*
 * Toggle button used as the header of ccExpander, carrying a flag image, the count of server rows
 * and an on flag as bindable dependency properties. The static constructor points the default
 * style key at this type, so a theme style for ccHeaderExpander applies instead of the
 * ToggleButton style. ccExpander sets CountryImage and LocationCount when it builds the header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace _VelbeVia.CustomContols
{
    public class ccHeaderExpander:System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty CountryImageProperty = DependencyProperty.Register(
            "CountryImage",
            typeof(ImageSource),
            typeof(ccHeaderExpander), new PropertyMetadata(null));
        public ImageSource CountryImage
        {
            get => (ImageSource)GetValue(CountryImageProperty); set => SetValue(CountryImageProperty, value);
        }

        public static readonly DependencyProperty LocationCountProperty = DependencyProperty.Register(
            "LocationCount",
            typeof(int),
            typeof(ccHeaderExpander), new PropertyMetadata(0));
        public int LocationCount
        {
            get => (int)GetValue(LocationCountProperty); set => SetValue(LocationCountProperty, value);
        }

        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            "IsOn",
            typeof(bool),
            typeof(ccHeaderExpander), new PropertyMetadata(false));
        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value);
        }

        static ccHeaderExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccHeaderExpander), new FrameworkPropertyMetadata(typeof(ccHeaderExpander)));
        }
    }
}
