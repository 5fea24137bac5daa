/*
 * Delegates for device events: a generic frame-data handler, a parameterless device handler, and
 * two handlers for definition-file load and install errors.
 */
namespace TelnoRen.Collect.Interfaces
{
    public delegate void DataReceivedEventHandler2<TFrameData>(object sender, DataReceivedEventArgs2<TFrameData> args);

    public delegate void DeviceEventHandler();

    public delegate void ErrorLoadingDefinitionFileEventHandler(object sender, ErrorLoadingCalibrationEventArgs args);

    public delegate void ErrorInstallingDefinitionFileEventHandler(object sender, ErrorInstallingDefinitionFileEventArgs args);

}
