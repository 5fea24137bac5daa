/*
 * Stands in for registry values by keeping them in an AppRegistry.json file inside a given hive
 * folder. The constructor loads that file, or first writes a default one built from the hive path.
 * It then wraps each of the eleven fields in a FakeAppRegistryValue. Each wrapper's handler writes
 * its new value into the one shared AppRegistryDto and serializes the whole DTO again, so any set
 * or delete rewrites the file at once. Some values are exposed as writable IAppRegistryValue and
 * the others only as IReadOnlyAppRegistryValue.
 */
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using Newtonsoft.Json;
using TelnoRen.Installation.Info;
using System;
using System.IO;

namespace MelraLin.App.Hive;

/// <summary>Implementation of <see cref="IAppRegistryService"/> to give to
/// DLLs which need registry values (normally from NSIS).
/// This stores values in a JSON file in the given hive folder instead of the registry.
/// </summary>
#pragma warning disable IDE0060
internal sealed class AppRegistryServiceForHive : IAppRegistryService
{
    private readonly FileInfo _registryValuesJsonFile;
    private readonly AppRegistryDto _dto;
    /// <summary>
    /// Each wrapper keeps its own copy of the current value for reads; the DTO field is only what
    /// gets written to disk.
    /// </summary>
    private readonly FakeAppRegistryValue _applicationPath, _databaseFilePathRedirect, _databasePath, _dataPath;
    private readonly FakeAppRegistryValue _install, _lastVerifiedTime, _manufacturerName, _path;
    private readonly FakeAppRegistryValue _sourceDir, _tempDirRedirect, _version;

    public AppRegistryServiceForHive(DirectoryInfo hiveDir)
    {
        ArgumentNullException.ThrowIfNull(hiveDir);
        // Ensures the folder exists before the JSON file in it is read or written.
        hiveDir.Create();

        const string JsonFileName = "AppRegistry.json";
        var jsonFilePath = hiveDir.GetFilePath(JsonFileName);
        // Must be set before SaveDefault runs on the next line, because SaveDefault writes to this
        // path.
        _registryValuesJsonFile = hiveDir.GetFileInfo(JsonFileName);
        // A missing file is replaced by defaults written to disk at once; a write error there is
        // not caught, so it escapes the constructor.
        var dto = System.IO.File.Exists(jsonFilePath) ? Read(jsonFilePath) : SaveDefault(hiveDir);

        _dto = dto;
        // Each lambda captures this instance: a change updates the matching DTO property and then
        // saves the full DTO, so values set through different wrappers all end up in the same
        // file.
        _applicationPath = new FakeAppRegistryValue(dto.ApplicationPath, value => { _dto.ApplicationPath = value; OnValueChanged(); });
        _databaseFilePathRedirect = new FakeAppRegistryValue(dto.DatabaseFilePathRedirect, value => { _dto.DatabaseFilePathRedirect = value; OnValueChanged(); });
        _databasePath = new FakeAppRegistryValue(dto.DatabasePath, value => { _dto.DatabasePath = value; OnValueChanged(); });
        _dataPath = new FakeAppRegistryValue(dto.DataPath, value => { _dto.DataPath = value; OnValueChanged(); });
        _install = new FakeAppRegistryValue(dto.Install, value => { _dto.Install = value; OnValueChanged(); });
        _lastVerifiedTime = new FakeAppRegistryValue(dto.LastVerifiedTime, value => { _dto.LastVerifiedTime = value; OnValueChanged(); });
        _manufacturerName = new FakeAppRegistryValue(dto.ManufacturerName, value => { _dto.ManufacturerName = value; OnValueChanged(); });
        _path = new FakeAppRegistryValue(dto.Path, value => { _dto.Path = value; OnValueChanged(); });
        _sourceDir = new FakeAppRegistryValue(dto.SourceDir, value => { _dto.SourceDir = value; OnValueChanged(); });
        _version = new FakeAppRegistryValue(dto.Version, value => { _dto.Version = value; OnValueChanged(); });
        _tempDirRedirect = new FakeAppRegistryValue(dto.TempDirRedirect, value => { _dto.TempDirRedirect = value; OnValueChanged(); });
    }

    /// <summary>Gets the application installation directory for the application that is currently running.</summary>
    public IReadOnlyAppRegistryValue ApplicationDir => _applicationPath;
    /// <summary>
    /// The names differ from the DTO: DatabaseFile reads DatabaseFilePathRedirect,
    /// DatabaseDirRedirect reads DatabasePath, DataDir reads DataPath and InstallDir reads Path.
    /// </summary>
    public IReadOnlyAppRegistryValue DatabaseFile => _databaseFilePathRedirect;
    public IAppRegistryValue DatabaseDirRedirect => _databasePath;
    public IAppRegistryValue DataDir => _dataPath;
    public IAppRegistryValue Install => _install;
    public IAppRegistryValue LastVerifiedTime => _lastVerifiedTime;
    public IReadOnlyAppRegistryValue ManufacturerName => _manufacturerName;
    public IReadOnlyAppRegistryValue InstallDir => _path;
    public IReadOnlyAppRegistryValue SourceDir => _sourceDir;
    public IReadOnlyAppRegistryValue TempDirRedirect => _tempDirRedirect;
    public IReadOnlyAppRegistryValue Version => _version;

    private static AppRegistryDto Read(string jsonFilePath)
    {
        var text = File.ReadAllText(jsonFilePath);
        var dto = JsonConvert.DeserializeObject<AppRegistryDto>(text);
        return dto!;
    }

    private void OnValueChanged() => Save(_dto);

    private void Save(AppRegistryDto dto)
    {
        // Write failures are logged as warnings and swallowed, so a setter returns normally even
        // though the file may not hold the new value.
        try
        {
            var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
            File.WriteAllText(_registryValuesJsonFile.FullName, json);
            Log.App.Debug((FormattableString)$"Saved registry JSON file.");
        }
        catch (Exception ex)
        {
            Log.App.Warn(ex, (FormattableString)$"Failed to save registry JSON file.");
        }
    }

    private AppRegistryDto SaveDefault(DirectoryInfo baseDir)
    {
        ArgumentNullException.ThrowIfNull(baseDir);

        var programDir = baseDir.Subdir("ProgramData")!;

        // Defaults come from the hive folder H: ApplicationPath is Application under H, DataPath
        // is H's ProgramData folder, the database file sits in that folder and Path is H itself;
        // the other optional entries start as null.
        AppRegistryDto dto = new()
        {
            ApplicationPath = baseDir.GetFilePath("Application"),
            DatabaseFilePathRedirect = programDir.GetFilePath("TelnoRenDB.s3db"),
            DatabasePath = null,
            DataPath = programDir.FullName,
            Install = null,
            LastVerifiedTime = null,
            ManufacturerName = "MelraLin",
            Path = baseDir.FullName,
            SourceDir = null,
            TempDirRedirect = null,
            Version = TelnoRen.Installation.Info.ProductInformation.Version.ToString(),
        };
        var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
        File.WriteAllText(_registryValuesJsonFile.FullName, json);
        Log.App.Debug((FormattableString)$"Saved default JSON file.");
        return dto;
    }

    /// <summary>Values from first implementation of a JSON replacement for the registry.</summary>
    private sealed class AppRegistryDto
    {
        /// <summary>
        /// Property names serve as the JSON keys, so renaming one stops existing files from filling
        /// it.
        /// </summary>
        public string? ApplicationPath { get; set; }
        public string? DatabaseFilePathRedirect { get; set; }
        public string? DatabasePath { get; set; }
        public string? DataPath { get; set; }
        public string? Install { get; set; }
        public string? LastVerifiedTime { get; set; }
        public string? ManufacturerName { get; set; }
        public string? Path { get; set; }
        public string? SourceDir { get; set; }
        public string? TempDirRedirect { get; set; }
        public string? Version { get; set; }
    }
}
#pragma warning restore IDE0060

/// <summary>Replacement for value from Windows Registry.
/// Each value is kept in memory and passed to a handler whenever it changes.
/// </summary>
#pragma warning disable IDE0060
internal sealed class FakeAppRegistryValue : IAppRegistryValue
{ 
    private readonly Action<string?> _afterSetValueHandler;
    private string? _value;

    public FakeAppRegistryValue(string? value, Action<string?> onValueChanged)
    {
        // Nothing is saved here; the handler runs only on later sets and deletes.
        _value = value;
        _afterSetValueHandler = onValueChanged ?? throw new ArgumentNullException(nameof(onValueChanged));
    }

    /// <summary>
    /// Deleting stores null and still runs the handler, so the null is saved as well.
    /// </summary>
    public void DeleteValue() => SetValue(null, false);
    public string? GetValue() => _value;

    public void SetValue(string? value, bool useRegFileToElevatePermissions = false)
    {
        _value = value;
        _afterSetValueHandler(_value);
    }

    public bool TryDeleteValue() => TrySetValue(null, false);
    public string? TryGetValue() => _value;

    /// <summary>
    /// Returns true whenever SetValue returns; an exception thrown by the handler propagates
    /// instead of producing false.
    /// </summary>
    public bool TrySetValue(string? value, bool useRegFileToElevatePermissions = false)
    {
        SetValue(value, useRegFileToElevatePermissions);
        return true;
    }
}
#pragma warning restore IDE0060
