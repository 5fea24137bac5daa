/*
 * Unsealed WPF user control whose constructor only loads the XAML-declared content.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public partial class CameraSettingsGuidedDetailEnhanceUserControl : UserControl
{
    public CameraSettingsGuidedDetailEnhanceUserControl()
    {
        InitializeComponent();
    }
}
