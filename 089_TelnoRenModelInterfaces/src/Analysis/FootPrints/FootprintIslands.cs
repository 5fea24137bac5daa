/*
 * Pairs a back-foot and a front-foot pressure island, passed through the primary constructor into
 * readonly fields that can't be reassigned.
 */
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public sealed class FootprintIslands(PressureIsland accBackFootIsland, PressureIsland accFrontFootIsland)
{
    public readonly PressureIsland BackFootIsland = accBackFootIsland;
    public readonly PressureIsland FrontFootIsland = accFrontFootIsland;
}
