/*
 * Exposes one shared, default-constructed PressureIsland instance for all callers.
 */
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Analysis.Stance;

public static class EmptyIsland
{
    public static readonly PressureIsland Instance = new();
}
