/*
 * Defines a radio-button list item that carries a server's ping state, delay text, country, city
 * and on/off flag as dependency properties, so a XAML template can bind to them and refresh when
 * they change. The static constructor points the default style key at this type, which makes WPF
 * look up a theme style keyed by ExpenderItem instead of reusing the RadioButton style.
 */
using System.Windows;
using System.Windows.Controls;
using _VelbeVia.Models;

namespace _VelbeVia.CustomContols
{
    public class ExpenderItem :RadioButton
    {
        static ExpenderItem()
        {
            // Without this override the control renders with the plain RadioButton template, and
            // the extra properties have nowhere to appear.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpenderItem), new FrameworkPropertyMetadata(typeof(ExpenderItem)));
        }

        public static readonly DependencyProperty PingStateProperty = DependencyProperty.Register("PingState", typeof(PingState), typeof(ExpenderItem), new PropertyMetadata(default(PingState)));
        public PingState PingState
        {
            get => (PingState)GetValue(PingStateProperty);
            set => SetValue(PingStateProperty, value);
        }

        public static readonly DependencyProperty DelayStateProperty = DependencyProperty.Register("DelayState", typeof(string), typeof(ExpenderItem), new PropertyMetadata(default(string)));
        public string DelayState
        {
            get => (string)GetValue(DelayStateProperty);
            set => SetValue(DelayStateProperty, value);
        }

        public static readonly DependencyProperty CountryProperty = DependencyProperty.Register("Country", typeof(string), typeof(ExpenderItem), new PropertyMetadata(default(string)));
        public string Country
        {
            get => (string)GetValue(CountryProperty);
            set => SetValue(CountryProperty, value);
        }

        public static readonly DependencyProperty CityProperty = DependencyProperty.Register("City", typeof(string), typeof(ExpenderItem), new PropertyMetadata(default(string)));
        public string City
        {
            get => (string)GetValue(CityProperty);
            set => SetValue(CityProperty, value);
        }

        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ExpenderItem), new PropertyMetadata(default(bool)));
        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        /// <summary>
        /// A plain CLR property rather than a dependency property, so assigning it raises no change
        /// notification and bindings to it will not refresh.
        /// </summary>
        public FreeServer Server { get; set; }
    }
}
