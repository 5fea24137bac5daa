namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// The value argument can hold a single value or several values, so receivers must check its
    /// type.
    /// </summary>
    public delegate void AudioEventDelegate(object sender, AudioEventType audioEvent, object value); // used for both single and multi valued events

    /// <summary>
    /// Triggered and UnTriggered are paired, and AudioValueChanged carries the latest level
    /// reading.
    /// </summary>
    public enum AudioEventType    
    {
        /// <summary>
        /// A new value for the audio threshold level has been obtained
        /// </summary>
        AudioValueChanged = 0,

        /// <summary>
        /// The trigger event has occurred
        /// </summary>
        AudioTriggered = 1,

        /// <summary>
        /// The untrigger event has occurred
        /// </summary>
        AudioUnTriggered = 2,
    }
}
