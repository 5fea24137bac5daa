/*
 * Turns a bound value into a BitmapImage loaded from the absolute URI that the value's ToString
 * gives. A null value, an empty string, or any failure while building the image yields null, so
 * the binding target shows no image. Failures are only logged at debug level. It converts one way
 * only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MotionCatalyst.Logging;

namespace MelraLin.WpfFramework.Converters
{
    public sealed class UriToCachedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return null;

                default:
                    break;
            }

            string filePath = null;
            try
            {
                // Any object is accepted, because only its string form is used. A string and a Uri
                // both work, as long as the text is an absolute URI.
                filePath = value.ToString();

                switch (string.IsNullOrEmpty(filePath))
                {
                    case true:
                        return null;
                }

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // UriKind.Absolute makes a relative path such as "images/a.png" throw
                // UriFormatException. That exception is caught below and becomes a null result.
                image.UriSource = new Uri(filePath, UriKind.Absolute);
                // OnLoad decodes the whole image during EndInit and then releases the source
                // stream, so the file is not held open while the image is shown. Load errors
                // therefore surface here, inside the try block.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;
                image.EndInit();

                return image;
            }
            catch (Exception ex)
            {
                // filePath may still be null here if ToString itself threw.
                Log.General.Debug(ex, "Could not create bitmap from filepath: " + filePath);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Two way conversion is not supported.");
        }
    }
}
