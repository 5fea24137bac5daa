/*
 * Positional record: one timed row of Fx, Fy, Fz, Mx, My, Mz, CopX and CopY values.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.ExportRawData.DataTypes;

public sealed record ForceFrameTsvData(TimeSpan Time, double Fx, double Fy, double Fz, double Mx, double My, double Mz, double CopX, double CopY);
