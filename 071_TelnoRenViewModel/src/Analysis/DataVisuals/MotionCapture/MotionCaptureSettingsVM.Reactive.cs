// Implementation part of the [Reactive] partial properties of MotionCaptureSettingsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Helpers;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class MotionCaptureSettingsVM
{
    public partial bool IsInPlayback { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsProcessing { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string MocapStatusText { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsMissingCameraCalibration { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ViewPort ViewPortToProcess { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsErrorPopupToggleChecked { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsCameraListVisiblePlayback { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
