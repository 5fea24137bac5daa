namespace MotionCatalyst.Present.UserControls.TestReportMode;

using MelraLin.MotionCatalyst.DomainModel.Utilities;

using TelnoRen.ViewModel.Common;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.TestReportMode.TakeActivies;
using TelnoRen.ViewModel.Interfaces.Windows;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using MelraLin.WpfFramework.Managers;

using TelnoRen.ViewModel.Concrete;
using TelnoRen.ViewModel.Concrete.TestReportMode.TakeActivies.Activities;
using TelnoRen.ViewModel.Interfaces.Windows.Dialogs.PlateCalibration;


public sealed partial class ActivityInfoControl
{
    /// <summary>
    /// Only loads the XAML; any behaviour comes from the markup and its data context, since this
    /// partial class adds nothing beyond the constructor.
    /// </summary>
    public ActivityInfoControl()
    {
        this.InitializeComponent();
    }
}
