/*
 * Holds one snapshot of force-plate analysis at a point in time: centre of pressure, forces,
 * torque, rate of force development, stance measures, free moments, centre-of-pressure velocity
 * and swing power, split into front, back and total where given. Every property is get-only and is
 * set once by the public constructor. ToString renders the values as a labelled multi-line report.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.Force;

using System;
using Collect.ForcePlate;
using Types;
using UnitsNet;

public class TorbetroForceAnalysisResult
{
  /// <summary>
  /// The argument order does not follow the property grouping. Centre of pressure comes total,
  /// back, front, while forces and rate of force development come front then back, so positional
  /// callers must match this order exactly. Every argument is stored unchanged.
  /// </summary>
  public TorbetroForceAnalysisResult(
    Length2d copTotal,
    Length2d copBack,
    Length2d copFront,
    ForceSample forcesFront,
    ForceSample forcesBack,
    double forcesTotal,
    Xyz<Force> forcesAggregated,
    Xyz<Torque> torqueTotal,
    Xyz<Force> rfdFront,
    Xyz<Force> rfdBack,
    double rfdTotal,
    double strideDistance,
    double strideWidth,
    double openDistance,
    double stanceAngle,
    double freeMomentFront,
    double freeMomentBack,
    double freeMomentTotal,
    Length2d copVelocity,
    double copVelocityTotal,
    double swingPower,
    TimeSpan time)
  {
    this.CenterOfPressureFront = copFront;
    this.CenterOfPressureBack = copBack;
    this.CenterOfPressureTotal = copTotal;
    this.ForcesFront = forcesFront;
    this.ForcesBack = forcesBack;
    this.ForcesTotal = forcesTotal;
    this.ForcesAggregated = forcesAggregated;
    this.TorqueTotal = torqueTotal;
    this.RateOfForceDevelopmentFront = rfdFront;
    this.RateOfForceDevelopmentBack = rfdBack;
    this.RateOfForceDevelopmentTotal = rfdTotal;
    this.StrideDistance = strideDistance;
    this.StrideWidth = strideWidth;
    this.OpenDistance = openDistance;
    this.StanceAngle = stanceAngle;
    this.FreeMomentFront = freeMomentFront;
    this.FreeMomentBack = freeMomentBack;
    this.FreeMomentTotal = freeMomentTotal;
    this.CenterOfPressureVelocity = copVelocity;
    this.CenterOfPressureVelocityTotal = copVelocityTotal;
    this.SwingPower = swingPower;
    this.Time = time;
  }

  /// <summary>
  /// Leaves every property at the default for its type, such as 0 for the doubles and TimeSpan.Zero
  /// for Time; being private, it cannot be called from outside this class.
  /// </summary>
  TorbetroForceAnalysisResult()
  {
  }

  public Length2d CenterOfPressureTotal { get; }

  public Length2d CenterOfPressureBack { get; }

  public Length2d CenterOfPressureFront { get; }

  /// <summary>
  /// Total force is a bare double, unlike the per-plate ForceSample values and the per-axis
  /// ForcesAggregated, so it carries no unit or axis of its own.
  /// </summary>
  public double ForcesTotal { get; }

  public ForceSample ForcesFront { get; }

  public ForceSample ForcesBack { get; }

  public Xyz<Force> ForcesAggregated { get; }

  public Xyz<Torque> TorqueTotal { get; }

  /// <summary>
  /// Total rate of force development is also a scalar double, while the front and back values are
  /// per-axis Xyz&lt;Force&gt;.
  /// </summary>
  public double RateOfForceDevelopmentTotal { get; }

  public Xyz<Force> RateOfForceDevelopmentFront { get; }

  public Xyz<Force> RateOfForceDevelopmentBack { get; }

  public double StrideDistance { get; }

  public double StrideWidth { get; }

  public double OpenDistance { get; }

  public double StanceAngle { get; }

  public double FreeMomentTotal { get; }

  public double FreeMomentFront { get; }

  public double FreeMomentBack { get; }

  /// <summary>
  /// Centre-of-pressure velocity is kept both as a 2D Length2d here and as a scalar total below.
  /// </summary>
  public Length2d CenterOfPressureVelocity { get; }

  public double CenterOfPressureVelocityTotal { get; }

  public double SwingPower { get; }

  public TimeSpan Time { get; }

  /// <summary>
  /// Builds the text with a StringBuilder, adding a header line and then one AppendLine per
  /// labelled value. string.Format uses the current culture, so a double such as 0.5 may print as
  /// 0,5. Composite values print through their own ToString.
  /// </summary>
  public override string ToString()
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    stringBuilder.AppendLine(" --- TorbetroForceAnalysisResult object ---");
    stringBuilder.AppendLine(string.Format("Center of Pressure - Front: {0}", this.CenterOfPressureFront));
    stringBuilder.AppendLine(string.Format("Center of Pressure - Back: {0}", this.CenterOfPressureBack));
    stringBuilder.AppendLine(string.Format("Center of Pressure - Total: {0}", this.CenterOfPressureTotal));
    stringBuilder.AppendLine(string.Format("Forces - Front: {0}", this.ForcesFront));
    stringBuilder.AppendLine(string.Format("Forces - Back: {0}", this.ForcesBack));
    stringBuilder.AppendLine(string.Format("Forces - Aggregated: {0}", this.ForcesAggregated));
    stringBuilder.AppendLine(string.Format("Torque - Total: {0}", this.TorqueTotal));
    stringBuilder.AppendLine(string.Format("Rate of Force Development - Front: {0}", this.RateOfForceDevelopmentFront));
    stringBuilder.AppendLine(string.Format("Rate of Force Development - Back: {0}", this.RateOfForceDevelopmentBack));
    stringBuilder.AppendLine(string.Format("Rate of Force Development - Total: {0}", this.RateOfForceDevelopmentTotal));
    stringBuilder.AppendLine(string.Format("Stride Distance: {0}", this.StrideDistance));
    stringBuilder.AppendLine(string.Format("Stride Width: {0}", this.StrideWidth));
    stringBuilder.AppendLine(string.Format("Open Distance: {0}", this.OpenDistance));
    stringBuilder.AppendLine(string.Format("Stance Angle: {0}", this.StanceAngle));
    stringBuilder.AppendLine(string.Format("Free Moment - Front: {0}", this.FreeMomentFront));
    stringBuilder.AppendLine(string.Format("Free Moment - back: {0}", this.FreeMomentBack));
    stringBuilder.AppendLine(string.Format("Free Moment - Total: {0}", this.FreeMomentTotal));
    stringBuilder.AppendLine(string.Format("Center of Pressure Velocity: {0}", this.CenterOfPressureVelocity));
    stringBuilder.AppendLine(string.Format("Center of Pressure Velocity - Total: {0}", this.CenterOfPressureVelocityTotal));
    stringBuilder.AppendLine(string.Format("Swing Power: {0}", this.SwingPower));
    stringBuilder.AppendLine(string.Format("Timestamp: {0}", this.Time));
    return stringBuilder.ToString();
  }
}
