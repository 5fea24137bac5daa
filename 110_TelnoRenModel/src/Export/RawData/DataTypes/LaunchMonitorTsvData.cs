/*
 * Carries one launch-monitor shot as a flat row: the device type, then nullable readings, so a
 * missing reading stays null rather than zero.
 */
using CsvHelper.Configuration.Attributes;
namespace TelnoRen.Model.Export.RawData.DataTypes;

/// <summary>
/// With no Name attributes, CsvHelper takes the headers from these property names.
/// </summary>
public sealed record LaunchMonitorTsvData(string DeviceType, double? ClubSpeed, double? BallSpeed, double? SmashFactor, double? BallHorizontalAngle, double? BallVerticalAngle, double? DynamicLoft, double? FaceAngle, double? SpinRate, double? SpinAxisHorizontal, double? SpinAxisVertical, double? ClubPath, double? AttackAngle, double? SwingPlaneHorizontal, double? SwingPlaneVertical, double? AirTime, double? CarryDistance, double? CarrySideDistance, double? DistanceWithRoll)
{
}
