// Implementation part of the [Reactive] partial properties of SkeletonDataVisualsVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Autofac.Features.AttributeFilters;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Services;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using IKinematicVM = TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IKinematicVM;
using IMotionCaptureCenterOfMassModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCenterOfMassModel;
using IMotionCaptureCoMSettingsModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCoMSettingsModel;
using IMotionCaptureJointTrajectoryBaseModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureJointTrajectoryBaseModel;
using IMotionCaptureJointTrajectoryLiveModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureJointTrajectoryLiveModel;
using IMotionCaptureSettingsModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureSettingsModel;
using IMotionCaptureToolsMenuModel = TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureToolsMenuModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using Halpe26Keypoint = MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

partial class SkeletonDataVisualsVM
{
    public partial bool HasActiveDataVisuals { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
}
