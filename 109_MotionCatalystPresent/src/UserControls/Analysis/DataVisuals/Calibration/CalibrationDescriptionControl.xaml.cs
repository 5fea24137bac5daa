/*
 * Code-behind that only loads the control's XAML content when constructed.
 */
namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.Calibration;

public sealed partial class CalibrationDescriptionControl
{
  public CalibrationDescriptionControl()
  {
    InitializeComponent();
  }
}
