/*
 * NotCalibrated is an alias of NeedsCalibration (1); every other name has its own value, from 0
 * through 11.
 */
namespace TelnoRen.Model.Interfaces.Station;

public enum StationReadiness { Ready, NeedsCalibration, Disconnected, Degraded, NotCalibrated = NeedsCalibration, MissingPlates = 4, PartialPlates = 5, NotReady = 6, HardwareConfigured = 7, Blocked = 8, Incomplete = 9, NeedsAttention = 10, Unhealthy = 11 }
