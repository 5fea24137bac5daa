/*
 * Turns any of three landing readings (last measured, flat impact, total) into one record of
 * nullable columns that a mapper can persist through its [Property] attributes. Each of the three
 * constructors copies the same seven values, renaming ForwardDistance to Carry and SideDistance to
 * Side. A null argument leaves the record as the parameterless constructor made it: Valid false
 * and every number null.
 */
using Castle.ActiveRecord;
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

public class DBLandingData
{
    public DBLandingData()
    {
    }

    public DBLandingData(LandingDataLastMeasured data) : this()
    {
        if (data == null)
        {
            return;
        }

        Valid = data.Valid;
        Time = data.Time;
        Carry = data.ForwardDistance;
        Side = data.SideDistance;
        HorizontalAngle = data.HorizontalAngle;
        VerticalAngle = data.VerticalAngle;
        Speed = data.Speed;
    }

    public DBLandingData(LandingDataFlatImpact data) : this()
    {
        if (data == null)
        {
            return;
        }

        Valid = data.Valid;
        Time = data.Time;
        Carry = data.ForwardDistance;
        Side = data.SideDistance;
        HorizontalAngle = data.HorizontalAngle;
        VerticalAngle = data.VerticalAngle;
        Speed = data.Speed;
    }

    public DBLandingData(LandingDataTotal data) : this()
    {
        if (data == null)
        {
            return;
        }

        Valid = data.Valid;
        Time = data.Time;
        Carry = data.ForwardDistance;
        Side = data.SideDistance;
        HorizontalAngle = data.HorizontalAngle;
        VerticalAngle = data.VerticalAngle;
        Speed = data.Speed;
    }

    [Property]
    public virtual double? Carry { get; set; }

    [Property]
    public virtual double? HorizontalAngle { get; set; }

    [Property]
    public virtual double? Side { get; set; }

    [Property]
    public virtual double? Speed { get; set; }

    [Property]
    public virtual double? Time { get; set; }

    [Property]
    public virtual bool Valid { get; set; }

    [Property]
    public virtual double? VerticalAngle { get; set; }

    /// <summary>
    /// Zeroes every value instead of nulling it. A cleared record therefore reads as a measured 0.0
    /// with Valid false, unlike a new record, whose numbers are null.
    /// </summary>
    public virtual void Clear()
    {
        Valid = false;
        Time = 0.0;
        Carry = 0.0;
        Side = 0.0;
        HorizontalAngle = 0.0;
        VerticalAngle = 0.0;
        Speed = 0.0;
    }
}
