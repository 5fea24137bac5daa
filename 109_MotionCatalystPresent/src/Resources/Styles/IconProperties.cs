/*
 * Declares attached IconWidth and IconHeight properties that styles can set on UI elements. The
 * accessor pairs are typed to UIElement, so only UIElements can use them through these helpers.
 */
using System.Windows;

namespace MotionCatalyst.Present.Resources.Styles;

public static class IconProperties
{
    /// <summary>
    /// Both dimensions default to 24.0 when an element sets neither property.
    /// </summary>
    public static readonly DependencyProperty IconWidthProperty =
       DependencyProperty.RegisterAttached(
           name: "IconWidth",
           propertyType: typeof(double),
           ownerType: typeof(IconProperties),
           defaultMetadata: new PropertyMetadata(24.0));

    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.RegisterAttached(
            name: "IconHeight",
            propertyType: typeof(double),
            ownerType: typeof(IconProperties),
            defaultMetadata: new PropertyMetadata(24.0));

    public static void SetIconWidth(UIElement element, double value) =>
        element.SetValue(IconWidthProperty, value);

    public static double GetIconWidth(UIElement element) =>
        (double)element.GetValue(IconWidthProperty);

    public static void SetIconHeight(UIElement element, double value) =>
        element.SetValue(IconHeightProperty, value);

    public static double GetIconHeight(UIElement element) =>
        (double)element.GetValue(IconHeightProperty);
}
