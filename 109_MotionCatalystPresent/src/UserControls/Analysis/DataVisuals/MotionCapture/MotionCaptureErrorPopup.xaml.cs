/*
 * Popup for motion capture errors; its hyperlinks open their target through the operating system.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Interaction logic for MotionCaptureErrorPopup.xaml
/// </summary>
public sealed partial class MotionCaptureErrorPopup : UserControl
{
    public MotionCaptureErrorPopup()
    {
        InitializeComponent();
    }
    
    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute makes the shell open the URI with its default handler instead of
        // treating it as an executable.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
    }
}
