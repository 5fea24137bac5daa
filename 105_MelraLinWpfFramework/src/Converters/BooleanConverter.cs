/*
 * Turns a bool binding value into one of two configurable values of type T and back; the
 * visibility subclass fixes these to Visible and Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MelraLin.WpfFramework.Converters;

public class BooleanConverter<T> : IValueConverter
{
    public BooleanConverter(T trueValue, T falseValue)
    {
        True = trueValue;
        False = falseValue;
    }

    public T True { get; set; }
    public T False { get; set; }

    public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b ? True : False;

    public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is T t && EqualityComparer<T>.Default.Equals(t, True);
}

public sealed class ConfigureableBooleanToVisibilityConverter : BooleanConverter<Visibility>
{
    public ConfigureableBooleanToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
}
