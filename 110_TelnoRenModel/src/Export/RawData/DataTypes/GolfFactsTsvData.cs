/*
 * One row: three swing time points, tempo, rhythm, peak rotational force and its timing, and club
 * type.
 */
namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record GolfFactsTsvData(
  TimeSpan StartOfTakeAway,
  TimeSpan TopOfBackSwing,
  TimeSpan Impact,
  double Tempo,
  double Rhythm,
  double MaxRotationalForce,
  double MaxRotationalForceTiming,
  string ClubType
  );
