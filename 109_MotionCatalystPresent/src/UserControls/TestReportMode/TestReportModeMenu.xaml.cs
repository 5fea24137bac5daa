namespace MotionCatalyst.Present.UserControls.TestReportMode;

using System.Windows;
using System.Windows.Controls;

using MelraLin.WpfFramework.Managers;


using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;

using MelraLin.WpfFramework;

using MotionCatalyst.Present.Dialogs;

public sealed partial class TestReportModeMenu
{
    /// <summary>
    /// Only loads the XAML; menu content and actions come from the markup and its bound data
    /// context.
    /// </summary>
    public TestReportModeMenu()
    {
        this.InitializeComponent();
    }
}
