/*
 * A capture viewport window: everything in IViewPortWindowVM plus a factory method for the video
 * device configuration view model. Instances of this type appear in CaptureWindowVMs on
 * IVideoViewVM.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using Microsoft.Win32;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IViewPortWindowCaptureVM : IViewPortWindowVM, IReactiveObject
    {
        IVideoDeviceConfigVM CreateConfigVM();
    }
}
