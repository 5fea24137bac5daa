/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.DataBoxes.KeyMetrics;

public sealed partial class DataBoxInternalKeyMetricsTableControl : UserControl
{
    public DataBoxInternalKeyMetricsTableControl()
    {
        InitializeComponent();
    }
}
