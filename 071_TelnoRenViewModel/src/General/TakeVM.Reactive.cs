// Implementation part of the [Reactive] partial properties of TakeVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using ReactiveUI;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.General;

partial class TakeVM
{
    /// <summary>
    /// Each property keeps its value in its own field-keyword backing storage. Reference-typed ones
    /// start null until first set, the non-nullable strings included. ClubTitle,
    /// ThumbnailOverlayText, Comment and Sport have private setters, so only TakeVM's own code
    /// changes them.
    /// </summary>
    public partial string ClubTitle { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// RaiseAndSetIfChanged compares with the type's default equality, so setting a string to equal
    /// text raises nothing.
    /// </summary>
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
    /// <summary>
    /// Sport and Activity start at their enum's zero value until set.
    /// </summary>
    public partial SportEnum Sport { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial ActivityEnum Activity { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial SessionModeEnum SessionMode { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Null counts as a value of its own here. Changing from a shaft to null, or back, raises a
    /// notification; null to null does not.
    /// </summary>
    public partial PelviRaShaftEnum? PelviRaShaft { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool HasMotionCapture { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
