/*
 * Aggregates a station's plate-position counts and readiness into one record and turns it into
 * localized status text through Loc.Service. The single-station text picks a message by readiness.
 * The switcher text reports only the offline count and yields null when nothing is offline.
 */
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>Aggregate health for a station's F/P plate positions.</summary>
public sealed record StationHealthSummary
{
    public required StationReadiness Readiness { get; init; }

    public required int ConnectedCount { get; init; }

    public required int TotalPositions { get; init; }

    public required int OfflineCount { get; init; }

    public required int UnassignedCount { get; init; }
}

public static class StationHealthSummaryExtensions
{
    /// <summary>Center/editor status strip copy.</summary>
    public static string ToSingleStationStatusText(this StationHealthSummary? health)
    {
        // This check runs before readiness is read, so a null summary or zero positions always
        // gives the no-devices text, even for a Ready station.
        if (health is null || health.TotalPositions == 0)
            return Loc.Service.GetString("Status.Station.NoDevices");

        // Disconnected formats TotalPositions rather than ConnectedCount. Any unlisted readiness
        // falls to the last arm: ConnectedCount 3 gives the Connected message with 3, and 0 gives
        // the no-devices text.
        return health.Readiness switch
        {
            StationReadiness.Ready => Loc.Service.GetString("Status.Station.AllDevicesReady"),
            StationReadiness.NeedsCalibration =>
                Loc.Service.GetFormattedString("Status.Station.ConnectedNeedsCalibration", health.ConnectedCount),
            StationReadiness.Degraded => Loc.Service.GetFormattedString("Status.Station.ConnectedDegraded", health.ConnectedCount),
            StationReadiness.Disconnected => Loc.Service.GetFormattedString("Status.Station.AssignedDisconnected", health.TotalPositions),
            _ => health.ConnectedCount > 0
                ? Loc.Service.GetFormattedString("Status.Station.Connected", health.ConnectedCount)
                : Loc.Service.GetString("Status.Station.NoDevices")
        };
    }

    /// <summary>
    /// Connection-only line for station display switcher — not capture readiness.
    /// Returns null when every assigned position is connected (all-good).
    /// </summary>
    public static string? ToSwitcherConnectionStatusText(this StationHealthSummary health) =>
        health.OfflineCount == 0
            ? null
            : Loc.Service.GetFormattedString("Analysis.StationSwitcher.PlatesOffline", health.OfflineCount);
}
