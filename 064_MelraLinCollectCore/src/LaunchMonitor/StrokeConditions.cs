/*
 * Settable context for a stroke: player, course, hole, ball and club, each possibly unset (null).
 */
namespace MelraLin.Collect.Core.LaunchMonitor;

public sealed class StrokeConditions
{
    public string? PlayerName { get; set; }
    public uint? PlayerID { get; set; }

    public string? CourseName { get; set; }
    public uint? Hole { get; set; }

    public string? BallName { get; set; }
    public string? ClubName { get; set; }
}
