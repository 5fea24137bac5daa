/*
 * WPF user control with an empty code-behind apart from the InitializeComponent call.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsProsilicaUserControl : UserControl
{
    public CameraSettingsProsilicaUserControl()
    {
        InitializeComponent();
    }
}
