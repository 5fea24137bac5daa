/*
 * Copies one launch reading into a record of nullable numeric columns that are persisted through
 * their [Property] attributes. The constructor takes each value from LaunchData under the same
 * name, one to one. Clear sets a subset of the values back to zero.
 */
using System;
using Castle.ActiveRecord;
using MelraLin.Collect.Core.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities.LaunchMonitor;

public class DBLaunchData
{
    public DBLaunchData()
    {
    }

    /// <summary>
    /// Chains to the empty constructor and then copies eighteen values. A null LaunchData skips the
    /// copy and leaves every column null. SidespinMod is not among the copied values, so it stays
    /// null on a record built here.
    /// </summary>
    public DBLaunchData(LaunchData data) : this()
    {
        if (data != null)
        {
            ClubSpeed = data.ClubSpeed;
            BallSpeed = data.BallSpeed;
            SmashFactor = data.SmashFactor;
            BallHorizontalAngle = data.BallHorizontalAngle;
            BallVerticalAngle = data.BallVerticalAngle;
            DynamicLoft = data.DynamicLoft;
            FaceAngle = data.FaceAngle;
            SpinRate = data.SpinRate;
            SpinAxisHorizontal = data.SpinAxisHorizontal;
            SpinAxisVertical = data.SpinAxisVertical;
            ClubPath = data.ClubPath;
            AttackAngle = data.AttackAngle;
            SwingPlaneHorizontal = data.SwingPlaneHorizontal;
            SwingPlaneVertical = data.SwingPlaneVertical;
            DCOR = data.DCOR;
            BackspinMagnitude = data.BackspinMagnitude;
            SidespinMagnitude = data.SidespinMagnitude;
            ImpactElevation = data.ImpactElevation;
        }
    }

    /// <summary>
    /// Sets the fourteen values from ClubSpeed through SwingPlaneVertical to 0.0 rather than null.
    /// DCOR, BackspinMagnitude, SidespinMagnitude, SidespinMod and ImpactElevation keep the values
    /// they had.
    /// </summary>
    public virtual void Clear()
    {
        ClubSpeed = 0.0;
        BallSpeed = 0.0;
        SmashFactor = 0.0;
        BallHorizontalAngle = 0.0;
        BallVerticalAngle = 0.0;
        DynamicLoft = 0.0;
        FaceAngle = 0.0;
        SpinRate = 0.0;
        SpinAxisHorizontal = 0.0;
        SpinAxisVertical = 0.0;
        ClubPath = 0.0;
        AttackAngle = 0.0;
        SwingPlaneHorizontal = 0.0;
        SwingPlaneVertical = 0.0;
    }

    [Property]
    public virtual double? ClubSpeed { get; set; }

    [Property]
    public virtual double? BallSpeed { get; set; }

    [Property]
    public virtual double? SmashFactor { get; set; }

    [Property]
    public virtual double? BallHorizontalAngle { get; set; }

    [Property]
    public virtual double? BallVerticalAngle { get; set; }

    [Property]
    public virtual double? DynamicLoft { get; set; }

    [Property]
    public virtual double? FaceAngle { get; set; }

    [Property]
    public virtual double? SpinRate { get; set; }

    [Property]
    public virtual double? SpinAxisHorizontal { get; set; }

    [Property]
    public virtual double? SpinAxisVertical { get; set; }

    [Property]
    public virtual double? ClubPath { get; set; }

    [Property]
    public virtual double? AttackAngle { get; set; }

    [Property]
    public virtual double? SwingPlaneHorizontal { get; set; }

    [Property]
    public virtual double? SwingPlaneVertical { get; set; }

    [Property]
    public virtual double? DCOR { get; set; }

    [Property]
    public virtual double? BackspinMagnitude { get; set; }

    [Property]
    public virtual double? SidespinMagnitude { get; set; }

    /// <summary>
    /// Still carries [Property], so it stays mapped, but the constructor never fills it; new code
    /// should read SidespinMagnitude, as the attribute directs.
    /// </summary>
    [Obsolete("Use SidespinMagnitude instead. Mod is only an approximation and specific to GaldaRio.")]
    [Property]
    public virtual double? SidespinMod { get; set; }

    [Property]
    public virtual double? ImpactElevation { get; set; }
}
