/*
 * Copies a launch-monitor LaunchData into the database LaunchData entity field by field, with no
 * unit conversion. The source type is fully qualified because both types are named LaunchData and
 * only the entity namespace is imported.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class DBLaunchDataExtensions
{
    public static LaunchData? ToEntity(this MelraLin.Collect.Core.LaunchMonitor.LaunchData? data)
    {
        // Null input yields null; DBStrokeDataExtensions turns that into an empty LaunchData.
        if (data is null) return null;
        return new LaunchData
        {
            ClubSpeed = data.ClubSpeed,
            BallSpeed = data.BallSpeed,
            SmashFactor = data.SmashFactor,
            BallHorizontalAngle = data.BallHorizontalAngle,
            BallVerticalAngle = data.BallVerticalAngle,
            DynamicLoft = data.DynamicLoft,
            FaceAngle = data.FaceAngle,
            SpinRate = data.SpinRate,
            SpinAxisHorizontal = data.SpinAxisHorizontal,
            SpinAxisVertical = data.SpinAxisVertical,
            ClubPath = data.ClubPath,
            AttackAngle = data.AttackAngle,
            SwingPlaneHorizontal = data.SwingPlaneHorizontal,
            SwingPlaneVertical = data.SwingPlaneVertical,
            DCOR = data.DCOR,
            BackspinMagnitude = data.BackspinMagnitude,
            SidespinMagnitude = data.SidespinMagnitude,
            ImpactElevation = data.ImpactElevation
        };
    }
}
