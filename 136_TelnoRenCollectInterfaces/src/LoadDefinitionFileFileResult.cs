namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Result of loading a file.
    /// </summary>
    public enum LoadDefinitionFileFileResult
    {
        /// <summary>
        /// The file was loaded successfully.
        /// </summary>
        Success,

        /// <summary>
        /// The file was not found.
        /// </summary>
        FileNotFound,

        /// <summary>
        /// An error occurred while loading the file.
        /// </summary>
        UnknownError,

        /// <summary>
        /// The device is not ready to load the file.
        /// </summary>
        DeviceNotReady,

        /// <summary>
        /// Loading files is not supported.
        /// </summary>
        NotSupported,

        /// <summary>
        /// File not loaded.
        /// </summary>
        NotLoaded,

        /// <summary>
        /// The file that was loaded was not a valid calibration file.
        /// </summary>
        InvalidCalibrationFile
    }
}
