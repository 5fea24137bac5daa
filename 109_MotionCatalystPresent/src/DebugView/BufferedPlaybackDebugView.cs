using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for BufferedPlaybackDebugView.xaml
/// </summary>
public sealed partial class BufferedPlaybackDebugView : UserControl
{
    /// <summary>
    /// Loads the XAML layout for the buffered playback panel.
    /// </summary>
    public BufferedPlaybackDebugView()
    {
        InitializeComponent();
    }
}
