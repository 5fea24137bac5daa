/*
 * Code-behind for launch monitor settings that only loads its XAML content.
 */
namespace MotionCatalyst.Present.UserControls;

public sealed partial class LaunchMonitorSettingsUserControl
{
  #region Construction

  public LaunchMonitorSettingsUserControl()
  {
    this.InitializeComponent();
  }

  #endregion Construction
}
