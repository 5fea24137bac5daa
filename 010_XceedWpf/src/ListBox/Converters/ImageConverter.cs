/*
 * Turns a bound value into an ImageSource: null and existing image sources pass through, a byte
 * array is decoded into a BitmapImage, and any other value gives null.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace Xceed.Wpf.ListBox.Converters
{
    public class ImageConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Targets that cannot hold an ImageSource get UnsetValue, so WPF treats the binding as
            // having produced no value.
            if( !targetType.IsAssignableFrom( typeof( ImageSource ) ) )
                return DependencyProperty.UnsetValue;

            if( ( value == null ) || ( value is ImageSource ) )
                return value;

            BitmapImage image = null;
            Byte[] imageAsBytes = value as Byte[];

            if( imageAsBytes != null )
            {
                Stream imageSource = new MemoryStream( imageAsBytes );

                image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image no longer reads
                // from the stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = imageSource;
                image.EndInit();
            }

            return image;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return null;
        }
    }
}
