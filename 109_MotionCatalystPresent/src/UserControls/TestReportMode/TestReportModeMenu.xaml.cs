namespace MotionCatalyst.Present.UserControls.TestReportMode;

using System.Windows;
using System.Windows.Controls;

using MelraLin.WpfFramework.Managers;

using MotionCatalyst.Present.TestReportMode;

using TelnoRen.ViewModel.Common;
using TelnoRen.ViewModel.Concrete;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;
using TelnoRen.ViewModel.Interfaces.Windows.Dialogs;

using MelraLin.WpfFramework;

using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces.Controllers.Uploading;
using TelnoRen.ViewModel.Interfaces.TestReportMode;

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
