/*
 * State and commands for the motion capture popup. It says whether capture can be toggled and
 * processing started, and which view port to process. ProcessMocapCommand starts processing and
 * CancelMocapProcessingCommand stops it, while IsProcessing, Progress and MocapStatusText report
 * how far it has got. Video sources come as a read-only observable list. Initialization errors
 * come as a list of strings alongside a HasInitializationError flag.
 */
using ReactiveUI;

using Splat;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;


namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureSettingsVM : IReactiveObject, IEnableLogger, IDisposable
{
 bool IsMocapButtonEnabled { get; }

 bool IsMocapButtonVisible { get; }

 bool IsMotionCaptureToggleChecked { get; set; }

 bool IsInPlayback { get; }
 bool IsMissingCameraCalibration { get; }

 bool IsProcessing { get; }
 double Progress { get; } // from 0 - 1
 string MocapStatusText { get; } // 1 out of 100..

 bool HasTakeOpenInViewPortB { get; }

 bool IsMotionCaptureToggleEnabled { get; }

 ViewPort ViewPortToProcess { get; set; }

 ICommand ProcessMocapCommand { get; }
 ICommand CancelMocapProcessingCommand { get; }

 ICommand ClosePopupCommand { get; }

 bool IsLoading { get; }
 bool IsLongLoading { get; }
 bool IsTakeModelLoading { get; }

 ReadOnlyObservableCollection<IMotionCaptureVideoSourceVM> VideoSources { get; }
 IList<string> InitializationErrors { get; }
 bool HasInitializationError { get; }
 bool IsErrorPopupToggleChecked { get; set; }

 bool IsCameraListVisiblePlayback { get; set; }
}
