/*
 * Code-behind for a camera list view; it only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Interaction logic for MocapCameraListControl.xaml
/// </summary>
public sealed partial class MocapCameraListControl : UserControl
{
    public MocapCameraListControl()
    {
        InitializeComponent();
    }
}
