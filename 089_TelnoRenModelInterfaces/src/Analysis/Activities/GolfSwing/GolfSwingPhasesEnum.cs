using System;

namespace TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;

/// <summary>
/// The phases follow the swing order starting at 0; the obsolete members keep the later numbers
/// occupied.
/// </summary>
public enum GolfSwingPhasesEnum
{
	Address=0,
	TakeAway,
	DownSwing,
	FollowThrough,
	Relax,
	[Obsolete("DO NOT USE")]
	EntireSwing,
	[Obsolete("DO NOT USE")]
	EntireBackSwing,
	[Obsolete("DO NOT USE")]
	EntRefrontSwing,
	// Phase names of legacy (V11 and older) take files, read by 077 Persistence/Export/TakeImporterV11OrLess:
	// Backswing runs from the start of the take-away to the top, Downswing ends at impact.
	Backswing = 8,
	Downswing = 9,
}
