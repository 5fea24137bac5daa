/*
 * Converts a string or another value to T with the TypeConverter that TypeDescriptor finds for T,
 * then casts the result. A null result throws for value types.
 */
using System.ComponentModel;
using System.Windows;

namespace MelraLin.WpfFramework.Helpers;

public class XamlParseConverter
{
    public T ConvertTo<T>(string originalString)
    {
        return (T)TypeDescriptor.GetConverter(typeof(T))
            .ConvertFromString(originalString);
    }

    public T ConvertTo<T>(object originalValue)
    {
        return (T)TypeDescriptor.GetConverter(typeof(T))
            .ConvertFrom(originalValue);
    }
}
