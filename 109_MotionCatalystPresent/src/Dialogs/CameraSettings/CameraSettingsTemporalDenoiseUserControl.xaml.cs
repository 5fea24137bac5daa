/*
 * WPF user control that loads its XAML and, in the DebugModeHelp click handler, opens the
 * HelpPopup element from that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs.CameraSettings;

public sealed partial class CameraSettingsTemporalDenoiseUserControl : UserControl
{
    #region Methods

    public CameraSettingsTemporalDenoiseUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only ever sets IsOpen to true, so repeated clicks leave the popup open.
    /// </summary>
    private void DebugModeHelp_Click(object sender, RoutedEventArgs e)
    {

        this.HelpPopup.IsOpen = true;
    }
    #endregion
}
