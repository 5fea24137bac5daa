using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces
{
    public enum FPPhysicalDevice
    {
        Vertical,
        Horizontal
    }

    public enum ForcePlateDeviceState
    {
        Idle,
        Measuring,
        Error
    }

    public enum InstallDefinitionFileResultType
    {
        /// <summary>
        /// Operation was successful.
        /// </summary>
        Success,

        /// <summary>
        /// If there was an error deleting an exists definition file.
        /// </summary>
        ErrorDeletingExisting,

        /// <summary>
        /// If there was an error copying the file, or if a spot-check of the file failed. 
        /// </summary>
        ErrorCopying,

        /// <summary>
        /// The specified source file was not found.
        /// </summary>
        SourceFileNotFound,

        /// <summary>
        /// Catch-all for unknown errors.
        /// </summary>
        UnknownError
    }

    /// <summary>
    /// Filtering chosen for pressure data; the filter's settings go in
    /// IPressureData.FilterParameters.
    /// </summary>
    public enum PressureDataFilterType
    {
        None,
        AreaNoiseFilter2D,
    }

    /// <summary>
    /// Kinds of recorded takes that a test device can replay.
    /// </summary>
    public enum TestTakeSwingType
    {
        NoPerson,
        StandingStill,
        GolfSwingNormal,
        IrregularMotion
    }

    /// <summary>
    /// Values 2 to 5 are fixed explicitly, so stored or exchanged numbers keep their meaning; value
    /// 1 is not used.
    /// </summary>
    public enum LaunchMonitorType
    {
        /// <summary>
        /// No launch monitor type.
        /// </summary>
        [StringValue("None")]
        None,
        /// <summary>
        /// A TrackMan device
        /// </summary>
        [StringValue("TrackMan")]
        Trackman = 2,
        /// <summary>
        /// A GaldaRio device
        /// </summary>
        [StringValue("GaldaRio")]
        Galdario = 3,

        /// <summary>
        /// A BriteTix device
        /// </summary>
        [StringValue("BriteTix")]
        BriteTix = 4,

        /// <summary>
        /// A ForeSight device
        /// </summary>
        [StringValue("ForeSight")]
        ForeSight = 5
    }

    /// <summary>
    /// Result of loading a definition file into a pressure pad device.
    /// </summary>
    public enum LoadDefinitionFileResult
    {
        Success,
        FileNotFound,
        UnknownError,
        DeviceNotReady,
        NotSupported,
        NotLoaded,
        InvalidCalibrationFile
    }
}
