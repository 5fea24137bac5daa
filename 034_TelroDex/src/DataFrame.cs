namespace TelroDex
{
    /// <summary>
    /// One sample of one device, as handed to <see cref="DataEventHandler"/>: a value per channel,
    /// in the device's channel order (see <see cref="DeviceInfo.ChannelNames"/>).
    /// </summary>
    public class DataFrame
    {
        /// <summary>
        /// Channel values; the buffer belongs to the device layer and may be reused after the callback.
        /// </summary>
        public float[] forceData;

        public DataFrame(float[] forceData)
        {
            this.forceData = forceData;
        }
    }
}
