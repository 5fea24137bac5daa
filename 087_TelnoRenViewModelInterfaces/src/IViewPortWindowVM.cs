/*
 * One video window in a viewport: its video source, image control, drawing controller, zoom model
 * and data visuals overlay. It also holds rotation, flip and mirror state. The rotation angle has
 * no setter here; instead the interface offers the 90-degree left and right rotate commands, while
 * flip and mirror are settable.
 */
using System.Windows;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.Controls.Drawing;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Interfaces;

public interface IViewPortWindowVM : IReactiveObject, IDisposable
{
    bool IsBusy { get; }
    FrameworkElement VideoImageControl { get; }
    DrawingController DrawingController { get; }
    bool Enabled { get; set; }
    VideoSource VideoSource { get; }
    /// <summary>
    /// Together with IsVideoFlipped and IsVideoMirrored, this matches the arguments of
    /// IDataVisualsViewPortVM.UpdateVideoTransforms.
    /// </summary>
    double VideoRotateAngle { get; }
    bool IsVideoFlipped { get; set; }
    System.Windows.Input.ICommand Rotate90DegreesLeftCommand { get; }
    System.Windows.Input.ICommand Rotate90DegreesRightCommand { get; }
    bool IsVideoMirrored { get; set; }
    void AlertPositionChanged();
    event Action PositionChanged;
    /// <summary>
    /// Asks the view to show the quick config dialog for this window.
    /// </summary>
    event Action<IViewPortWindowVM> ShowQuickConfigDialog;
    IZoomVM Zoom { get; }
    ViewPort ViewPort { get; }
    IDataVisualsViewPortVM DataVisualsViewPortVM { get; }
}
