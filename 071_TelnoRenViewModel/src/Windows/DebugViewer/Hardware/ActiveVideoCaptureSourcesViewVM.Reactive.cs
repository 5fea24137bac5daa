// Implementation part of the [Reactive] partial properties of ActiveVideoCaptureSourcesViewVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

partial class ActiveVideoCaptureSourcesViewVM
{
    public partial bool IsActive { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
