using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace MelraLin.WpfFramework.Converters
{
    /// <summary>
    /// Flattens a collection of <see cref="ValidationError"/> into a single string
    /// that can be bound to a tooltip, status bar, or other single-value sink.
    /// </summary>
    [ValueConversion(typeof(ReadOnlyObservableCollection<ValidationError>), typeof(string))]
    public sealed class ValidationErrorsToStringConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning a fresh instance lets XAML use the converter inline as a markup extension
        /// without declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new ValidationErrorsToStringConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other input, including null, gives an empty string.
            if (value is not ReadOnlyObservableCollection<ValidationError> errors)
                return string.Empty;

            // Errors whose content is not a string contribute null, which Join renders as an empty
            // line.
            return string.Join("\n",
                errors.Select(e => e.ErrorContent as string).ToArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
