/*
 * Holds the values gathered for one take in a report: name and club, swing and face angle figures,
 * phase timings, force values, a comment and images kept as raw byte arrays. Index is fixed at
 * construction, and every other property can be set.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils;

namespace TelnoRen.Model.Report;

public sealed class TakeReportData(int index)
{
    public int Index { get; } = index;
    public string Name { get; set; }
    public string Club { get; set; }
    /// <summary>
    /// Each pair holds a time offset and a weight value, where a null value stands for a point with
    /// no value.
    /// </summary>
    public IEnumerable<Tuple<TimeSpan, double?>> WeightDistributionValues { get; set; }
    public double FaceAngle { get; set; }
    public double SwingPlaneH { get; set; }
    public double SwingPlaneV { get; set; }
    public double FaceAngleDiffSwingPlaneH { get; set; }
    public double LaunchAngleH { get; set; }
    public double Rythm { get; set; }
    public TimeSpan SwingDuration { get; set; }
    public string Comment { get; set; }
    public byte[] PressureAndStanceDataBoxImage { get; set; }
    public byte[] TorqueDataBoxImage { get; set; }
    public DateTime Date { get; set; }
    public TimeSpan SwingPhaseTimeStart { get; set; }
    public TimeSpan SwingPhaseTimeTop { get; set; }
    public TimeSpan SwingPhaseTimeImpact { get; set; }
    public byte[] LmImage { get; set; }
    public double ForceFactor { get; set; }
    public TimeSpan MaxForceTiming { get; set; }
    public double MaxForce { get; set; }
}
