using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// The library's lessons tab (ISwingExplorerLessonsVM); everything is bound in the XAML.
/// </summary>
public sealed partial class SwingExplorerLessonsControl : UserControl
{
    public SwingExplorerLessonsControl()
    {
        InitializeComponent();
    }
}
