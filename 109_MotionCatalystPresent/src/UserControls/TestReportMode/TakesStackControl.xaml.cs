/*
 * Only loads the XAML through InitializeComponent; the control's content and bindings are defined
 * entirely in its markup.
 */
namespace MotionCatalyst.Present.UserControls.TestReportMode;

using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;
using System.Windows.Controls;

public sealed partial class TakesStackControl
{
    public TakesStackControl()
    {
        this.InitializeComponent();
    }
}
