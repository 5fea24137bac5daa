using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class DBStrokeConditionsExtensions
{
    // Default names written when the shot's conditions have none of their own.
    private const string MissingName = "N/A";

    /// <summary>
    /// Builds the stroke-data conditions entity from the shot's conditions,
    /// defaulting any missing name so the required columns are never null.
    /// </summary>
    public static StrokeConditions? ToEntity(this MelraLin.Collect.Core.LaunchMonitor.StrokeConditions? conditions)
    {
        // Null conditions give null, not a row of defaults.
        if (conditions is null) return null;
        // PlayerID and Hole are copied as given; only the four names fall back to the default.
        return new StrokeConditions
        {
            PlayerID = conditions.PlayerID,
            PlayerName = conditions.PlayerName ?? MissingName,
            CourseName = conditions.CourseName ?? MissingName,
            Hole = conditions.Hole,
            BallName = conditions.BallName ?? MissingName,
            ClubName = conditions.ClubName ?? MissingName
        };
    }
}
