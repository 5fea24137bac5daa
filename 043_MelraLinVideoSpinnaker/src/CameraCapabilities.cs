/*
 * A mutable record of what one camera supports, filled in through its setters, with a one-line
 * text summary.
 */
using SpinnakerNET;

namespace MelraLin.Video.Spinnaker
{
    public sealed class CameraCapabilities
    {
        public bool IsGigECamera { get; set; }

        public bool SupportsChunkData { get; set; }

        /// <summary>
        /// Null when no packet size limit is known.
        /// </summary>
        public long? MaxPacketSize { get; set; }

        public uint MinSdkBuffers { get; set; }

        public string DeviceModel { get; set; } = string.Empty;
        public bool RequiresHeartbeatDisable { get; set; }

        public override string ToString()
        {
            // Any camera that is not GigE is reported as USB3.
            string type = IsGigECamera ? "GigE" : "USB3";
            string chunk = $"ChunkData={SupportsChunkData}";
            // The packet part is left out when no limit is known, giving "Model (GigE):
            // ChunkData=True" rather than "Model (GigE): ChunkData=True, MaxPacket=9000".
            string packet = MaxPacketSize is null ? "" : $", MaxPacket={MaxPacketSize}";
            return $"{DeviceModel} ({type}): {chunk}{packet}";
        }
    }
}
