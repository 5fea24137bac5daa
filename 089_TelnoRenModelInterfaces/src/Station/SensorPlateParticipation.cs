namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Two-state switch, observed through IStationHardwareStore.SensorPlateParticipation.
/// </summary>
public enum SensorPlateParticipation { Enabled, Disabled }
