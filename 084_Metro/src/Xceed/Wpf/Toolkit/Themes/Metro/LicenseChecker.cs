/*
 * Holds an attached Check property whose only effect is a side effect: a change of its value on
 * any object calls Licenser.VerifyLicense. Setting it from a style or markup therefore starts the
 * license check.
 */
using System.Windows;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  class LicenseChecker : DependencyObject
  {
    #region Check Property

    internal static readonly DependencyProperty CheckProperty =
        DependencyProperty.RegisterAttached
        (
          "Check",
          typeof( bool ),
          typeof( LicenseChecker ),
          new FrameworkPropertyMetadata( false, new PropertyChangedCallback( OnCheckChanged ) )
        );

    internal static bool GetCheck( DependencyObject obj )
    {
      return ( bool )obj.GetValue( CheckProperty );
    }

    internal static void SetCheck( DependencyObject obj, bool value )
    {
      obj.SetValue( CheckProperty, value );
    }

    /// <summary>
    /// Runs only on an actual change, for example from the default false to true; assigning the
    /// same value again raises no callback.
    /// </summary>
    static void OnCheckChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
    {
      Licenser.VerifyLicense();
    }

    #endregion Check Property
  }
}
