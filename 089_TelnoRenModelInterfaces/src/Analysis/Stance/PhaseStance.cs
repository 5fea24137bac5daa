/*
 * Pairs a phase bookmark with its stance sample as a record struct with value equality.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;

namespace TelnoRen.Model.Interfaces.Analysis.Stance;

public record struct PhaseStance(
    Bookmark Phase,
    IStanceSample Stance
);
