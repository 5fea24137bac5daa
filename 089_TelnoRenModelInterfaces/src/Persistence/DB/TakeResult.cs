/*
 * Flat, fully mutable record of one take: launch-monitor measurements as nullable UnitsNet
 * quantities, plus club, student, session links, rating and video clips. A null measurement means
 * no value was stored. UnitsNet quantities carry their own unit, so callers convert them with the
 * quantity's methods instead of assuming a unit.
 */
using System;
using System.Collections.Generic;

using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

using UnitsNet;

namespace TelnoRen.Model.Interfaces.Persistence.DB;

public sealed class TakeResult
{
    public RotationalSpeed? BackSpin { get; set; }
    public Speed? BallSpeed { get; set; }
    public Length? Carry { get; set; }
    public int? ClubID { get; set; }
    public string? ClubName { get; set; }
    public Speed? ClubSpeed { get; set; }
    public string? Comments { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Both session IDs are nullable, so a take can carry either link, both, or none.
    /// </summary>
    public int? GroupSessionID { get; set; }
    public int Id { get; set; }
    public bool IsStudentLeftHanded { get; set; }
    public Angle? LaunchAngle { get; set; }
    public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }
    public int OnlineID { get; set; }
    public RatingEnum Rating { get; set; }
    public DateTime Recorded { get; set; }
    public DateTime SessionDate { get; set; }
    public RotationalSpeed? SideSpin { get; set; }
    public double? SmashFactor { get; set; }
    public Angle? SpinAxisRoll { get; set; }
    public Angle? SpinAxisYaw { get; set; }
    public RotationalSpeed? SpinRate { get; set; }
    public SportEnum Sport { get; set; }
    public ActivityEnum Activity { get; set; }
    public SessionModeEnum SessionMode { get; set; }
    public string? StudentName { get; set; }
    public int? StudentSessionID { get; set; }
    /// <summary>
    /// Starts null despite the non-nullable type, so readers must assign or check it first.
    /// </summary>
    public List<VideoClip> VideoClips { get; set; } = default!;
    public PelviRaShaftEnum? PelviRaShaft { get; set; }
    public bool HasMotionCapture { get; set; }
    public Guid? StationId { get; set; }
}
