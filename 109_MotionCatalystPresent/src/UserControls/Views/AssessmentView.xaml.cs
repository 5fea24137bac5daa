using System.Windows;
using System.Windows.Controls;
using MotionCatalyst.Present.UserControls.Assessment;

namespace MotionCatalyst.Present.UserControls.Views;

public sealed partial class AssessmentView : UserControl
{
    /// <summary>
    /// Layout and visual-state switching come from the XAML triggers; no view model is bound in
    /// code.
    /// </summary>
    public AssessmentView()
    {
        InitializeComponent();
    }
}
