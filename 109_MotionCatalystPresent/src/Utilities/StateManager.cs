/*
 * Attached string property that moves an element into a named visual state whenever the property's
 * value changes, so a XAML binding can drive VisualStateManager.
 */
using System.Windows;

namespace MotionCatalyst.Present.Utilities;

public sealed class StateManager : DependencyObject
{
    #region public static string GetVisualStateProperty(DependencyObject obj)
    public static string GetVisualStateProperty(DependencyObject obj)
    {
        return (string)obj.GetValue(VisualStatePropertyProperty);
    }
    #endregion // public static string GetVisualStateProperty(DependencyObject obj)

    #region public static void SetVisualStateProperty(DependencyObject obj, string value)
    public static void SetVisualStateProperty(DependencyObject obj, string value)
    {
        obj.SetValue(VisualStatePropertyProperty, value);
    }
    #endregion // public static void SetVisualStateProperty(DependencyObject obj, string value)

    #region public static readonly DependencyProperty VisualStatePropertyProperty.
    /// <summary>
    /// No default value is given, so the getter returns null until set; the callback fires only on
    /// an actual change, so assigning the same state name twice does not reapply it.
    /// </summary>
    public static readonly DependencyProperty VisualStatePropertyProperty = DependencyProperty.RegisterAttached("VisualStateProperty",
                                                                                                                typeof(string),
                                                                                                                typeof(StateManager),
                                                                                                                new PropertyMetadata((s, e) =>
    {
        var stateProperty = (string)e.NewValue;
        // Null or blank names and targets that are not FrameworkElements leave the current state
        // as it is.
        if (s is FrameworkElement fe &&
            !string.IsNullOrWhiteSpace(stateProperty))
        {
            // GoToElementState looks for state groups defined on the element itself rather than in
            // a control template; no transitions are used, and its false result for an unknown
            // name is ignored.
            VisualStateManager.GoToElementState(fe, stateProperty, false);
        }
    }));
    #endregion // public static readonly DependencyProperty VisualStatePropertyProperty.
}
