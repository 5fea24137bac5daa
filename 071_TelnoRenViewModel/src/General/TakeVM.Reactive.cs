// Implementation part of the [Reactive] partial properties of TakeVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive.Disposables;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General.Notifications;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.General;

partial class TakeVM
{
    public partial string ClubTitle { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string TakeTime { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string ThumbnailOverlayText { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool HasNoThumbnail { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsOpen { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsNew { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial int MaximumRotationalForce { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string? Comment { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsBroken { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string? SportName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowClub { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string? StudentName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial SportEnum Sport { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ActivityEnum Activity { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial SessionModeEnum SessionMode { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial PelviRaShaftEnum? PelviRaShaft { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool HasMotionCapture { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
