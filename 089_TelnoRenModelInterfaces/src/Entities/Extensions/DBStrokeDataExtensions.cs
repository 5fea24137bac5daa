/*
 * Builds a StrokeData entity from a launch-monitor stroke by converting its launch data and three
 * landing readings with the sibling ToEntity overloads. Any part that converts to null becomes a
 * default-constructed entity, so a non-null stroke always has all four parts set.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class DBStrokeDataExtensions
{
    public static StrokeData? ToEntity(this MelraLin.Collect.Core.LaunchMonitor.StrokeData? data)
    {
        if (data is null) return null;
        return new StrokeData()
        {
            LaunchData = data.LaunchData.ToEntity() ?? new LaunchData(),
            LandingLastMeasured = data.LandingLastMeasured.ToEntity() ?? new LandingData(),
            LandingFlatImpact = data.LandingFlatImpact.ToEntity() ?? new LandingData(),
            LandingTotal = data.LandingTotal.ToEntity() ?? new LandingData()
        };
    }
}
