/*
 * One time-stamped row of three force, three moment and two Cop values.
 */
namespace TelnoRen.Model.Export.RawData.DataTypes;
public sealed record ForceFrameTsvData(
  TimeSpan Time,
  double Fx,
  double Fy,
  double Fz,
  double Mx,
  double My,
  double Mz,
  double CopX,
  double CopY
);
