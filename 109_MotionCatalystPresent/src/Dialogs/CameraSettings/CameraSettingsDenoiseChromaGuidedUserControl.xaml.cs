/*
 * WPF user control with no code-behind logic beyond loading its XAML in the constructor.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsDenoiseChromaGuidedUserControl : UserControl
{
    public CameraSettingsDenoiseChromaGuidedUserControl()
    {
        InitializeComponent();
    }
}
