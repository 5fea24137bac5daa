/*
 * Persists the player, course, hole, ball and club behind one launch-monitor reading in the
 * StrokeConditions table, with one row per LaunchMonitorData sharing its key. The empty
 * constructor fills "N/A" placeholder text and zero IDs, and the copying constructor overwrites
 * them from a StrokeConditions when one is given. Clear blanks the text to empty strings rather
 * than "N/A".
 */
using Castle.ActiveRecord;
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

[ActiveRecord("StrokeConditions")]
public class DBStrokeConditions : EntityBaseClass
{
    public DBStrokeConditions()
    {
        PlayerID = 0U;
        PlayerName = "N/A";
        CourseName = "N/A";
        Hole = 0U;
        BallName = "N/A";
        ClubName = "N/A";
    }

    public DBStrokeConditions(StrokeConditions conditions) : this()
    {
        if (conditions != null)
        {
            PlayerID = conditions.PlayerID;
            PlayerName = conditions.PlayerName;
            CourseName = conditions.CourseName;
            Hole = conditions.Hole;
            BallName = conditions.BallName;
            ClubName = conditions.ClubName;
        }
    }

    [Property]
    public virtual string BallName { get; set; }

    [Property]
    public virtual string ClubName { get; set; }

    [Property]
    public virtual string CourseName { get; set; }

    [Property]
    public virtual uint? Hole { get; set; }

    /// <summary>
    /// The Foreign generator takes this id from the linked LaunchMonitorData, so that property must
    /// be set before the row is saved.
    /// </summary>
    [PrimaryKey(PrimaryKeyType.Foreign, "LaunchMonitorDataID")]
    public override int id { get; set; }

    [OneToOne]
    public virtual LaunchMonitorData LaunchMonitorData { get; set; }

    [Property]
    public virtual uint? PlayerID { get; set; }

    [Property]
    public virtual string PlayerName { get; set; }

    public virtual void Clear()
    {
        PlayerID = 0U;
        PlayerName = "";
        CourseName = "";
        Hole = 0U;
        BallName = "";
        ClubName = "";
    }
}
