using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.State;

/// <summary>
/// Pairs a take with the viewport it is shown in, so both travel together as one value.
/// </summary>
public readonly record struct PlaybackModelTakeEntry(ViewPort ViewPort, ITakeWithData Take);
