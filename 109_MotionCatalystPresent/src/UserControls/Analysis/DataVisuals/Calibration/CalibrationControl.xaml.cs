/*
 * Code-behind that closes the info popup and unchecks its toggle button on a preview left
 * mouse-button press.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.Calibration;

public sealed partial class CalibrationControl
{
  public CalibrationControl()
  {
    InitializeComponent();
  }

  private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    InfoPopup.IsOpen = false;

    InfoButton.IsChecked = false;
  }
}
