/*
 * WPF user control whose constructor loads its markup; no further behavior lives in code.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsProsilicaROIUserControl : UserControl
{
    public CameraSettingsProsilicaROIUserControl()
    {
        InitializeComponent();
    }
}
