/*
 * Radio button carrying an image and a path geometry as dependency properties for its template,
 * with its default style key set to this type. As a RadioButton, checking one unchecks the others
 * in the same group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace _VelbeVia.CustomContols
{
    public class ccPage:RadioButton
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource",
            typeof(ImageSource),
            typeof(ccPage), new PropertyMetadata(null));
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value);
        }

      

        /// <summary>
        /// Data is typed as PathGeometry, so only a PathGeometry, not any other Geometry, can be
        /// assigned.
        /// </summary>
        public static readonly  DependencyProperty DataProperty = DependencyProperty.Register(
            "Data",
            typeof(PathGeometry),
            typeof(ccPage), new PropertyMetadata(null));
        public System.Windows.Media.PathGeometry Data
        {
            get => (System.Windows.Media.PathGeometry)GetValue(DataProperty); set => SetValue(DataProperty, value);
        }

        static ccPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccPage), new FrameworkPropertyMetadata(typeof(ccPage)));
        }
    }
}
