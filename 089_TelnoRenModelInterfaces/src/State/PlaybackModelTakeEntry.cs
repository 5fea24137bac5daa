using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.State;

/// <summary>
/// Pairs a take with the viewport it is shown in, so both travel together as one value.
/// A class (the callers read the nullable ActivePlaybackTakeA.Value.Take); ViewPort is 095's, the one
/// the file imports (inside TelnoRen.Model.Interfaces the bare name is 089 Enums.cs's older ViewPort).
/// </summary>
public sealed record PlaybackModelTakeEntry(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort ViewPort, ITakeWithData Take);
