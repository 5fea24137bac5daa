/*
 * Declares an attached CornerRadius property with a default of zero, which styles can set on any
 * DependencyObject. The static Get/Set pair follows the naming XAML needs for attached properties.
 */
using System.Windows;

namespace MotionCatalyst.Present.Resources.Styles;

public static class ButtonProperties
{
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
        name: "CornerRadius",
        propertyType: typeof(CornerRadius),
        ownerType: typeof(ButtonProperties),
        new PropertyMetadata(new CornerRadius(0)));

    public static void SetCornerRadius(DependencyObject obj, CornerRadius value)=>
        obj.SetValue(CornerRadiusProperty, value);

    public static CornerRadius GetCornerRadius(DependencyObject obj) =>
        (CornerRadius)obj.GetValue(CornerRadiusProperty);
}
