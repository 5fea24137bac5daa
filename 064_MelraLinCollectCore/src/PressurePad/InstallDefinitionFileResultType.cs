namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Uninitialized is the default value, so an unset result never reads as Success.
/// </summary>
public enum InstallDefinitionFileResultType
{
    Uninitialized,
    Success,
    ErrorDeletingExisting,
    ErrorCopying,
    SourceFileNotFound,
    UnknownError,
    // The installed file seems to be for some other device, take an exact match of what model
    // they say it is, compared to which device is running this software.
    DefinitionFileForOtherDevice,
}
