/*
 * Code-behind for a settings user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.ForceVectors;

public sealed partial class ForceVectorSettingsControl : UserControl
{
    public ForceVectorSettingsControl()
    {
        InitializeComponent();
    }
}
