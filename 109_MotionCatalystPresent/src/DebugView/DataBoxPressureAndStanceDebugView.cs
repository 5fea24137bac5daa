/*
 * Code-behind for a debug user control that only loads its markup in the constructor.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.DebugView;

/// <summary>
/// Interaction logic for DataBoxPressureAndStanceDebugView.xaml
/// </summary>
public sealed partial class DataBoxPressureAndStanceDebugView : UserControl
{
    public DataBoxPressureAndStanceDebugView()
    {
        InitializeComponent();
    }
}
