/*
 * Some names share a value: Active and IncludedInCaptures equal Enabled (0), and Inactive and
 * Excluded equal Disabled (1).
 */
namespace TelnoRen.Model.Interfaces.Station;

public enum SensorPlateParticipation { Enabled, Disabled, Active = Enabled, IncludedInCaptures = Enabled, Inactive = Disabled, Excluded = Disabled, None = 2, Observer = 3, Markerless = 4, IsInUse = 5, MUST = 6, NonPositional = 7, SensorPlateRollOverFull = 8 }
