using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MotionCatalyst.Present.UserControls.Assessment;
using TelnoRen.ViewModel.Interfaces.Assessment;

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

    /// <summary>
    /// The wheel over the videos steps frames through the assessment's hot keys. It arrives here
    /// only when nothing inside handled it (Ctrl+wheel zooms in the view port).
    /// </summary>
    private void MultiViewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (DataContext is IAssessmentVM vm && vm.HotKey.MouseWheel.CanExecute(e))
            vm.HotKey.MouseWheel.Execute(e);
    }
}
