/*
 * Code-behind for the pressure distribution settings panel; it only loads its XAML layout and adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Material.Icons;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.PressureDistribution;

/// <summary>
/// Interaction logic for PressureDistributionSettingsControl.xaml
/// </summary>
public sealed partial class PressureDistributionSettingsControl : UserControl
{
    public PressureDistributionSettingsControl()
    {
        InitializeComponent();
    }
}
