/*
 * Combines the configuration source and topology ports and adds publishers for the source and the
 * station count, plus registration of a set-source callback.
 */
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationConfigurationMediator : IPlateConfigurationSourcePort, IStationTopologyPort
{
    void PublishConfigurationSource(ConfigurationSource source);
    void PublishStationCount(int count);
    void RegisterSetSourceCallback(Action<ConfigurationSource> callback);
}
