/*
 * One viewport window, the base for both capture and playback windows. It holds the busy state,
 * the video image control and drawing controller, the video source, rotation, flip, mirror and Ccm
 * toggles, zoom, and the ViewPort with its data visuals. Rotation is read-only and changes through
 * the two 90-degree commands, while flip and mirror can be set directly.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Logging;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using ReactiveUI.SourceGenerators;
using MelraLin.WpfFramework.Controls.Drawing;
using System.Windows;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IViewPortWindowVM : IReactiveObject, IDisposable
    {
        bool IsBusy { get; }

        FrameworkElement VideoImageControl { get; }

        DrawingController DrawingController { get; }

        bool Enabled { get; set; }
        VideoSource VideoSource { get; }
        /// <summary>
        /// Together with IsVideoFlipped and IsVideoMirrored, this matches the three parameters of
        /// IDataVisualsViewPortVM.UpdateVideoTransforms.
        /// </summary>
        double VideoRotateAngle { get; }

        bool IsVideoFlipped { get; set; }

        ICommand Rotate90DegreesLeftCommand { get; }
        ICommand Rotate90DegreesRightCommand { get; }

        bool IsVideoMirrored { get; set; }

        bool IsCcmEnabled { get; set; }

        bool CanToggleCcm { get; }

        void AlertPositionChanged();

        event Action PositionChanged;

        IZoomVM Zoom { get; }

        ViewPort ViewPort { get; }
        IDataVisualsViewPortVM DataVisualsViewPortVM { get; }

        ICommand OpenQuickConfigCommand { get; }
    }
}
