namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents pressure data with device and layout identifiers
/// </summary>
/// <param name="Data">the pressure data</param>
/// <param name="DeviceId">the device identifier</param>
/// <param name="LayoutId">the layout identifier</param>
public sealed record PressureDataWithPlateId(PressureData Data, PressurePadIdentifier DeviceId, string LayoutId)
{
}
