/*
 * Code-behind that only loads the markup through InitializeComponent; all layout, bindings and
 * behavior of this control are declared in XAML.
 */
namespace MotionCatalyst.Present.UserControls.TestReportMode;


using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using MelraLin.WpfFramework.Managers;



public sealed partial class ActivityInfoControl
{
    public ActivityInfoControl()
    {
        this.InitializeComponent();
    }
}
