/*
 * WPF user control whose code-behind does nothing but load its XAML in the constructor.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsRawDenoiseGreenGuidedUserControl : UserControl
{
    public CameraSettingsRawDenoiseGreenGuidedUserControl()
    {
        InitializeComponent();
    }
}
