/*
 * XAML markup extension that returns every value of the given enum type as an array, for example
 * as a list source.
 */
using System;
using System.Windows.Markup;

namespace MelraLin.WpfFramework.MarkupExtensions;

[MarkupExtensionReturnType(typeof(object[]))]
public class EnumValuesExtension : MarkupExtension
{
    public EnumValuesExtension()
    {
    }

    public EnumValuesExtension(Type enumType)
    {
        EnumType = enumType;
    }

    /// <summary>
    /// Lets XAML pass the enum type as the positional argument.
    /// </summary>
    [ConstructorArgument("enumType")]
    public Type? EnumType { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // Without a type there is nothing to list, so it throws instead of returning null.
        if (EnumType == null)
            throw new ArgumentException("The enum type is not set");
        return Enum.GetValues(EnumType);
    }
}
