#region

using System.Diagnostics.CodeAnalysis;

#endregion

namespace TelnoRen.Video.PointGrey.Interop {
    /// <summary>
    /// Mirrors the driver's error codes, so each value must stay numerically equal to the C side;
    /// calls return one of these and only FC2_ERROR_OK means success.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum fc2Error {
        /// <summary>
        /// Negative sentinel, so a returned code cannot be assumed non-negative.
        /// </summary>
        FC2_ERROR_UNDEFINED = -1, // Undefined
        FC2_ERROR_OK = 0, // Function returned with no errors.
        FC2_ERROR_FAILED = 1, // General failure.
        FC2_ERROR_NOT_IMPLEMENTED = 2, // Function has not been implemented.
        FC2_ERROR_FAILED_BUS_MASTER_CONNECTION = 3, // Could not connect to Bus Master.
        FC2_ERROR_NOT_CONNECTED = 4, // Camera has not been connected.
        FC2_ERROR_INIT_FAILED = 5, // Initialization error.
        FC2_ERROR_NOT_INTITIALIZED = 6, // Camera has not been initialized.
        FC2_ERROR_INVALID_PARAMETER = 7, // Invalid parameter passed to function.
        FC2_ERROR_INVALID_SETTINGS = 8, // Setting set to camera is invalid.
        FC2_ERROR_INVALID_BUS_MANAGER = 9, // Invalid Bus Manager object.
        FC2_ERROR_MEMORY_ALLOCATION_FAILED = 10, // Could not allocate memory.
        FC2_ERROR_LOW_LEVEL_FAILURE = 11, // Low level error.
        FC2_ERROR_NOT_FOUND = 12, // Device not found.
        FC2_ERROR_FAILED_GUID = 13, // GUID failure.
        FC2_ERROR_INVALID_PACKET_SIZE = 14, // Packet size set to camera is invalid.
        FC2_ERROR_INVALID_MODE = 15, // Invalid mode has been passed to function.
        FC2_ERROR_NOT_IN_FORMAT7 = 16, // Error due to not being in Format7.
        FC2_ERROR_NOT_SUPPORTED = 17, // This feature is unsupported.
        FC2_ERROR_TIMEOUT = 18, // Timeout error.
        FC2_ERROR_BUS_MASTER_FAILED = 19, // Bus Master Failure.
        FC2_ERROR_INVALID_GENERATION = 20, // Generation Count Mismatch.
        FC2_ERROR_LUT_FAILED = 21, // Look Up Table failure.
        FC2_ERROR_IIDC_FAILED = 22, // IIDC failure.
        FC2_ERROR_STROBE_FAILED = 23, // Strobe failure.
        FC2_ERROR_TRIGGER_FAILED = 24, // Trigger failure.
        FC2_ERROR_PROPERTY_FAILED = 25, // Property failure.
        FC2_ERROR_PROPERTY_NOT_PRESENT = 26, // Property is not present.
        FC2_ERROR_REGISTER_FAILED = 27, // Register access failed.
        FC2_ERROR_READ_REGISTER_FAILED = 28, // Register read failed.
        FC2_ERROR_WRITE_REGISTER_FAILED = 29, // Register write failed.
        FC2_ERROR_ISOCH_FAILED = 30, // Isochronous failure.
        FC2_ERROR_ISOCH_ALREADY_STARTED = 31, // Isochronous transfer has already been started.
        FC2_ERROR_ISOCH_NOT_STARTED = 32, // Isochronous transfer has not been started.
        FC2_ERROR_ISOCH_START_FAILED = 33, // Isochronous start failed.
        FC2_ERROR_ISOCH_RETRIEVE_BUFFER_FAILED = 34, // Isochronous retrieve buffer failed.
        FC2_ERROR_ISOCH_STOP_FAILED = 35, // Isochronous stop failed.
        FC2_ERROR_ISOCH_SYNC_FAILED = 36, // Isochronous image synchronization failed.
        FC2_ERROR_ISOCH_BANDWIDTH_EXCEEDED = 37, // Isochronous bandwidth exceeded.
        FC2_ERROR_IMAGE_CONVERSION_FAILED = 38, // Image conversion failed.
        FC2_ERROR_IMAGE_LIBRARY_FAILURE = 39, // Image library failure.
        FC2_ERROR_BUFFER_TOO_SMALL = 40, // Buffer is too small.
        FC2_ERROR_IMAGE_CONSISTENCY_ERROR = 41, // There is an image consistency error.
        /// <summary>
        /// Never returned; forces the native enum to 32 bits so the managed int-backed enum keeps
        /// the same size.
        /// </summary>
        FC2_ERROR_FORCE_32BITS = 0x7FFFFFFF
    }
}
