/*
 * Reads the model, device id, image size, pixel format, frame rate and detected hardware
 * capabilities once from an initialized Spinnaker camera into an immutable record. Spinnaker
 * errors are turned into VideoException, and all other errors into InvalidOperationException.
 */
using System;
using System.Globalization;
using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Read-only properties of a camera captured at initialization and cached,
    /// so acquisition does not need to query the SDK repeatedly.
    /// </summary>
    public sealed record CameraProperties(
        string ModelName,
        string DeviceId,
        int Width,
        int Height,
        SpinnakerNET.PixelFormatEnums PixelFormat,
        double FrameRate,
        bool IsGigE,
        CameraCapabilities Capabilities)
    {
        /// <summary>
        /// Reads the cached properties from a managed camera's node map.
        /// Throws if the camera is not initialized.
        /// </summary>
        public static CameraProperties Create(SpinnakerNET.IManagedCamera camera)
        {
            ArgumentNullException.ThrowIfNull(camera);

            // Node values are only read after initialization, so an uninitialized camera is
            // rejected before any node is touched.
            if (!camera.IsInitialized())
            {
                throw new InvalidOperationException("Camera must be initialized to read properties");
            }

            try
            {
                // The detected capabilities supply both IsGigE and the full Capabilities value, so
                // the two always agree.
                var capabilities = SpinnakerHardwareDetector.DetectCapabilities(camera);
                // A missing model or device id becomes "Unknown". The pixel format is parsed from
                // the node's enum name.
                return new CameraProperties(
                    ModelName: camera.DeviceModelName?.Value ?? "Unknown",
                    DeviceId: camera.DeviceID?.Value ?? "Unknown",
                    Width: (int)camera.Width.Value,
                    Height: (int)camera.Height.Value,
                    PixelFormat: Enum.Parse<SpinnakerNET.PixelFormatEnums>(camera.PixelFormat.Value.String),
                    FrameRate: camera.AcquisitionFrameRate.Value,
                    IsGigE: capabilities.IsGigECamera,
                    Capabilities: capabilities);
            }
            catch (SpinnakerNET.SpinnakerException ex)
            {
                throw new VideoException(VideoErrorEnum.CameraError, "Failed to read camera properties", ex);
            }
            catch (Exception ex)
            {
                // Covers non-Spinnaker failures, such as a pixel format name that Enum.Parse does
                // not recognize. The camera model is passed through AddData under the key
                // cameraModel.
                throw new InvalidOperationException("Failed to read camera properties", ex)
                    .AddData("cameraModel", camera.DeviceModelName?.Value);
            }
        }

        public override string ToString()
        {
            // Any camera that is not GigE is labelled USB3.
            var type = IsGigE ? "GigE" : "USB3";
            // The invariant culture makes the frame rate always use a period as the decimal point;
            // for example, 59.94 prints as 59.9.
            return $"{ModelName} ({DeviceId}): {Width}x{Height}@{FrameRate.ToString("F1", CultureInfo.InvariantCulture)}fps, {PixelFormat} [{type}]";
        }
    }
}
