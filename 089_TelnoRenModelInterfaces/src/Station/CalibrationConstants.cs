using System;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Calibration freshness-policy constants.
/// </summary>
public static class CalibrationConstants
{
    /// <summary>
    /// Fixed 30-calendar-day freshness window.
    /// </summary>
    public static readonly TimeSpan FreshnessThreshold = TimeSpan.FromDays(30);
}
