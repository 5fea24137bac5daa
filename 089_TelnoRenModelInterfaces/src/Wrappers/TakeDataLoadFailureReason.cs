namespace TelnoRen.Model.Interfaces.Wrappers;

/// <summary>
/// Cause of a per-channel take-data load failure, so consumers can
/// discriminate damaged-on-disk from missing recordings via a typed
/// enum.
/// </summary>
public enum TakeDataLoadFailureReason
{
    /// <summary>
    /// The file exists on disk but could not be parsed or decoded.
    /// </summary>
    Damaged = 0,

    /// <summary>
    /// The file does not exist on disk at its expected path.
    /// </summary>
    Missing = 1,

    // Names 110 Wrappers/TakeWithDataExtensions uses; ToString may print an alias.
    Malformed = Damaged,

    FileNotFound = Missing,
}
