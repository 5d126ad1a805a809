/*
 * Button control with a corner radius, an image and an attached server record, styled by a theme
 * style keyed to its own type. ResetStyle clears what the button shows so it can be reused.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using _VelbeVia.Models;

namespace _VelbeVia.CustomContols
{
    public class ccButtonIcon:Button
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(ccButtonIcon), new PropertyMetadata(default(CornerRadius)));
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource",
            typeof(ImageSource),
            typeof(ccButtonIcon), new PropertyMetadata(null));
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Plain CLR property, not a dependency property, so bindings get no change notice;
        /// ResetStyle leaves it as it is.
        /// </summary>
        public FreeServer Server { get; set; }

        static ccButtonIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ccButtonIcon), new FrameworkPropertyMetadata(typeof(ccButtonIcon)));
        }


        /// <summary>
        /// Swaps a set image for an empty BitmapImage rather than null, then clears Tag and
        /// Content.
        /// </summary>
        public void ResetStyle()
        {
            if (ImageSource!=null)
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage();
            }
            Tag = null;
            Content = null;
        }
    }
}
