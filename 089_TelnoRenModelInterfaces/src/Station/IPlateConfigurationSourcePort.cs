/*
 * Exposes the plate configuration source as an observable, together with a method to set it.
 */
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IPlateConfigurationSourcePort
{
    IObservable<ConfigurationSource> PlateConfigurationSource { get; }
    void SetPlateConfigurationSource(ConfigurationSource source);
}
