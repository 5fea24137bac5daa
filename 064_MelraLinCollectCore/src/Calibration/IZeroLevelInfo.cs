/*
 * Gives the UTC time a stored zero level was last edited.
 */
using System;

namespace MelraLin.Collect.Core.Calibration {
    public interface IZeroLevelInfo {
        DateTime LastEditedUtc { get; }
    }
}
