/*
 * Negates a numeric binding value in either direction, picking the cast from the binding's target
 * type rather than from the value itself.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MelraLin.WpfFramework.Converters;

public class NegateValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (targetType == typeof(double))
        {
            // The value is unboxed to the target type, so it must already be exactly that type; a
            // boxed int with a double target throws InvalidCastException.
            return -(double)value;
        }
        else if (targetType == typeof(int))
        {
            // In the default unchecked context, int.MinValue negates to itself.
            return -(int)value;
        }
        else if (targetType == typeof(float))
        {
            return -(float)value;
        }
        else if (targetType == typeof(decimal))
        {
            return -(decimal)value;
        }
        else if (targetType == typeof(long))
        {
            return -(long)value;
        }
        else if (targetType == typeof(short))
        {
            // Unary minus on short yields an int, so the result is cast back to short.
            return (short)-(short)value;
        }
        else
        {
            // Any other target type, such as byte, is rejected.
            throw new System.NotSupportedException("Type not supported: " + targetType);
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Negation is its own inverse, so converting back repeats Convert with the source type as
        // target.
        return Convert(value, targetType, null, culture);
    }
}
