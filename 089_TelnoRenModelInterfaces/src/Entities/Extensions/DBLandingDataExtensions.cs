/*
 * Maps each of three launch-monitor landing readings (last measured, flat impact, total) to the
 * same LandingData entity shape, renaming ForwardDistance to Carry and SideDistance to Side. A
 * null reading gives null, which DBStrokeDataExtensions replaces with an empty LandingData.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class DBLandingDataExtensions
{
    /// <summary>
    /// The overload is chosen by the static type of the argument. All three bodies are identical,
    /// so a field added to LandingData must be copied in each of them.
    /// </summary>
    public static LandingData? ToEntity(this LandingDataLastMeasured? data)
    {
        if (data is null) return null;
        return new LandingData
        {
            Valid = data.Valid,
            Time = data.Time,
            Carry = data.ForwardDistance,
            Side = data.SideDistance,
            HorizontalAngle = data.HorizontalAngle,
            VerticalAngle = data.VerticalAngle,
            Speed = data.Speed
        };
    }

    public static LandingData? ToEntity(this LandingDataFlatImpact? data)
    {
        if (data is null) return null;
        return new LandingData
        {
            Valid = data.Valid,
            Time = data.Time,
            Carry = data.ForwardDistance,
            Side = data.SideDistance,
            HorizontalAngle = data.HorizontalAngle,
            VerticalAngle = data.VerticalAngle,
            Speed = data.Speed
        };
    }

    public static LandingData? ToEntity(this LandingDataTotal? data)
    {
        if (data is null) return null;
        return new LandingData
        {
            Valid = data.Valid,
            Time = data.Time,
            Carry = data.ForwardDistance,
            Side = data.SideDistance,
            HorizontalAngle = data.HorizontalAngle,
            VerticalAngle = data.VerticalAngle,
            Speed = data.Speed
        };
    }
}
