/*
 * Legacy enums for sensor units, force plate devices and pressure data filters, each numbered
 * implicitly upward from zero.
 */
namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

#region SensorUnit
public enum LegacyV1_SIUnitTypes
{
	Undefined = 0,
	Error,
	Generic,
	KiloNewton,
	Kilogram,
	Percent,
	Seconds,
	/// <summary>
	/// Implicit numbering gives Newton the value 7, counting from Undefined at 0, so inserting a
	/// member above it would shift this value.
	/// </summary>
	Newton,
	Newtonmeter,
	Meter,
	Centimeter,
	Millimeter,
	Volt
}
#endregion

#region ForcePlateDeviceTypes
public enum LegacyV1_ForcePlateDeviceType
{
	None = 0,
	TestDevice,
	Spider8,
	NI9237,
}
#endregion

#region ForcePlateFilterTypes
public enum LegacyV1_PressureDataFilterType
{
	None = 0,
	AreaNoiseFilter2D,
}
#endregion
