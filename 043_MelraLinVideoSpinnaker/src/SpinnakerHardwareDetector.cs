/*
 * Probes a Spinnaker camera for transport and feature facts and packs them into a
 * CameraCapabilities value. DetectCapabilities calls each public probe and derives heartbeat
 * handling from the GigE result, while GetMaxPacketSize runs the GigE check again on its own. Each
 * probe catches its own SDK failures and answers with a conservative value, so a camera that
 * cannot be queried looks like a USB3 device without chunk data. A null camera raises
 * ArgumentNullException from every public probe.
 */
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;

namespace MelraLin.Video.Spinnaker;

public static class SpinnakerHardwareDetector
{
    public static CameraCapabilities DetectCapabilities(IManagedCamera camera)
    {
        ArgumentNullException.ThrowIfNull(camera);

        try
        {
            var isGigE = IsGigECamera(camera);
            // MinSdkBuffers is fixed at 10 whatever was detected, the same value the defaults
            // carry, and RequiresHeartbeatDisable simply mirrors the GigE result.
            var capabilities = new CameraCapabilities
            {
                IsGigECamera       = isGigE,
                SupportsChunkData  = SupportsChunkData(camera),
                MaxPacketSize      = GetMaxPacketSize(camera),
                DeviceModel        = GetDeviceModel(camera),
                MinSdkBuffers      = 10,
                RequiresHeartbeatDisable = isGigE
            };

            Log.Video.Trace($"Detected camera capabilities: {capabilities}");
            return capabilities;
        }
        catch (Exception ex)
        {
            // Reached only by an exception that escapes the probes' own handlers; the whole result
            // is then replaced by the defaults.
            Log.Video.Warn(ex, "Failed to detect camera capabilities, using defaults");
            return CreateDefaultCapabilities();
        }
    }

    public static bool IsGigECamera(IManagedCamera camera)
    {
        ArgumentNullException.ThrowIfNull(camera);

        try
        {
            // Direct nodemap query
            if (TryDetectGigEFromNodeMap(camera.GetTLDeviceNodeMap()))
                return true;

            // Fallback string check
            var deviceType = camera.TLDevice.DeviceType.Value;
            var deviceTypeString = deviceType.ToString();
            // The fallback accepts the device type's text if it contains either substring, so a
            // value whose name includes "GEV" counts as GigE.
            return deviceTypeString?.Contains("GEV") == true || deviceTypeString?.Contains("GigE") == true;
        }
        catch (Exception ex)
        {
            // Any failure answers false, which also makes GetMaxPacketSize return null.
            Log.Video.Warn($"Failed to detect GigE camera type: {ex.Message}, assuming USB3");
            return false;
        }
    }

    public static bool SupportsChunkData(IManagedCamera camera)
    {
        ArgumentNullException.ThrowIfNull(camera);

        try
        {
            // Only the presence of the three chunk nodes is checked, not whether chunk mode is
            // currently on.
            return camera.ChunkModeActive != null &&
                   camera.ChunkSelector   != null &&
                   camera.ChunkEnable     != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static long? GetMaxPacketSize(IManagedCamera camera)
    {
        // Non-GigE cameras have no packet size, so null is returned without reading the node.
        if (!IsGigECamera(camera))
            return null;

        try
        {
            return camera.TLDevice.GevDeviceMaximumPacketSize?.Value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string GetDeviceModel(IManagedCamera camera)
    {
        ArgumentNullException.ThrowIfNull(camera);

        try
        {
            return camera.DeviceModelName?.Value ?? "Unknown";
        }
        catch (Exception)
        {
            return "Unknown";
        }
    }

    private static bool TryDetectGigEFromNodeMap(INodeMap nodeMapTLDevice)
    {
        try
        {
            // A missing or unreadable node, or a missing GigEVision entry, answers false so
            // IsGigECamera moves on to its string check.
            var deviceTypeNode = nodeMapTLDevice.GetNode<IEnum>("DeviceType");
            if (deviceTypeNode == null || !deviceTypeNode.IsReadable)
                return false;

            var gigeEntry = deviceTypeNode.GetEntryByName("GigEVision");
            if (gigeEntry == null)
                return false;

            return deviceTypeNode.Value == gigeEntry.Value;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static CameraCapabilities CreateDefaultCapabilities()
    {
        return new CameraCapabilities
        {
            IsGigECamera              = false,
            SupportsChunkData         = false,
            MaxPacketSize             = null,
            DeviceModel               = "Unknown",
            MinSdkBuffers             = 10,
            RequiresHeartbeatDisable  = false
        };
    }
}
