/*
 * Defines a Mask attached property that holds a SolidColorBrush for command buttons. Its typed
 * accessors pass the target to ValidationHelper.NotNull before they read or write the value.
 */
using System.Windows;
using System.Windows.Media;
using MelraLin.WpfFramework.Controls.CommandButtons.Primitives;
using MelraLin.WpfFramework.Extensions.Validation_helpers;

namespace MelraLin.WpfFramework.Controls.CommandButtons;

public static class CommandButtons
{
    /// <summary>
    /// Defaults to null. Assigning a different brush triggers a re-render, but changing the same
    /// brush instance, such as its Color, does not.
    /// </summary>
    public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached(
        "Mask",
        typeof(SolidColorBrush),
        typeof(CommandButtons),
        new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender | FrameworkPropertyMetadataOptions.AffectsRender));

    [AttachedPropertyBrowsableForType(typeof(CommandButtonBase))]
    public static SolidColorBrush GetMask(CommandButtonBase obj)
    {
        ValidationHelper.NotNull(obj, nameof(obj));
        return (SolidColorBrush)obj.GetValue(MaskProperty);
    }

    public static void SetMask(CommandButtonBase obj, SolidColorBrush value)
    {
        ValidationHelper.NotNull(obj, nameof(obj));
        obj.SetValue(MaskProperty, value);
    }
}
