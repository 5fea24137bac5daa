using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.Video;
using TelnoRen.Model.Settings;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for DataVisualsDebugView.xaml
/// </summary>
public sealed partial class DataVisualsDebugView : UserControl
{
    public DataVisualsDebugView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The candidate is the current text with the new input appended, so "-" or "12a" is rejected,
    /// as is anything past int.MaxValue.
    /// </summary>
    private void PercentageInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only allow non-negative whole numbers as input.
        if (!int.TryParse(( (TextBox)sender ).Text + e.Text, out int percent) || percent < 0) e.Handled = true;
    }
}
