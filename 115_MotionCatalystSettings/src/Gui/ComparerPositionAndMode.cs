/*
 * Treats two layout entries as matching when they fill the same slot, meaning equal view mode,
 * databox mode, viewport and databox index; a null on either side never matches.
 */
using System.Collections.Generic;

namespace MotionCatalyst.Settings.Gui;

internal sealed class ComparerPositionAndMode : IEqualityComparer<DataBoxLayoutEntry>
{
    public bool Equals(DataBoxLayoutEntry x, DataBoxLayoutEntry y) =>
        y != null && x != null && x.DataBoxIndex == y.DataBoxIndex && x.DataBoxMode == y.DataBoxMode &&
        x.ViewMode == y.ViewMode && x.ViewportIndex == y.ViewportIndex;

    public int GetHashCode(DataBoxLayoutEntry obj) => obj.GetHashCode();
}
