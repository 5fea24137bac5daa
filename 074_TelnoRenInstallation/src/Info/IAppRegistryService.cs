/*
 * Declares typed access to the application's registry values, split into read-only values and
 * values that can also be set or deleted. Each operation comes in a plain form and a Try form.
 */
namespace TelnoRen.Installation.Info
{
    public interface IAppRegistryService
    {
        IReadOnlyAppRegistryValue ApplicationDir { get; }
        IAppRegistryValue DatabaseDirRedirect { get; }
        IReadOnlyAppRegistryValue DatabaseFile { get; }
        IAppRegistryValue DataDir { get; }
        IAppRegistryValue Install { get; }
        IReadOnlyAppRegistryValue InstallDir { get; }
        IAppRegistryValue LastVerifiedTime { get; }
        IReadOnlyAppRegistryValue ManufacturerName { get; }
        IReadOnlyAppRegistryValue SourceDir { get; }
        IReadOnlyAppRegistryValue TempDirRedirect { get; }
        IReadOnlyAppRegistryValue Version { get; }
    }

    /// <summary>
    /// Extends the read-only contract, so a writable value can be passed wherever only reading is
    /// needed.
    /// </summary>
    public interface IAppRegistryValue : IReadOnlyAppRegistryValue
    {
        void DeleteValue();
        /// <summary>
        /// The elevation flag is optional and defaults to false, so callers that omit it get the
        /// plain write.
        /// </summary>
        void SetValue(string value, bool useRegFileToElevatePermissions = false);
        bool TryDeleteValue();
        bool TrySetValue(string value, bool useRegFileToElevatePermissions = false);
    }

    public interface IReadOnlyAppRegistryValue
    {
        string GetValue();
        string TryGetValue();
    }
}
