namespace TelnoRen.Model.Hardware.LaunchMonitor
{

    /// <summary>
    /// The LaunchMonitorTrigger listener.
    /// </summary>
    public interface ILaunchMonitorTriggerListener
    {
        /// <summary>
        /// Strokes the data updated.
        /// </summary>
        /// <param name="updatedLaunchMonitorData">The updated launch monitor data.</param>
        void StrokeDataUpdated(LaunchMonitorData updatedLaunchMonitorData);

        /// <summary>
        /// Strokes the data complete.
        /// </summary>
        /// <param name="completeLaunchMonitorData">The complete launch monitor data.</param>
        void StrokeDataComplete(LaunchMonitorData completeLaunchMonitorData);
    }
}
