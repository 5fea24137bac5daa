namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Describes a sensor device (a pressure pad, a force plate or a composite of them) apart from
/// any connected device, so that sensor plate filters can pick from a set of descriptions.
/// </summary>
public interface IDeviceDescription
{
}
