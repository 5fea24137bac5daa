using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using ProtoBuf;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;

namespace MelraLin.Collect.PressurePad;

/// <summary>
/// Provides serialization capabilities for pressure pad zero set .
/// </summary>
/// <remarks>
/// <para>
/// Thread Safety: This class uses a lock to protect the baseline data but
/// LOAD and SAVE operations use FileStreams and are NOT protected against
/// concurrent access to such file resources.
/// </para>
/// <para>
/// The baseline data is a 2D array [totalLines, linesPerDevice] representing
/// the neutral workload of the connected pressure plates.
/// </para>
/// </remarks>
public sealed class PressurePadZeroSetSerializer
{
    private PressurePadIdentifier _DeviceIdentifier;

    private const int CurrentSerializationVersion = 1;
    private const string ZeroSetFileExtension = ".pbuf";

    private readonly IApplicationPaths _applicationPaths;
    /// <summary>
    /// Guards only the in-memory baseline reference; file reads and writes made under it are not
    /// serialized against other processes or other instances using the same file.
    /// </summary>
    private readonly Lock _zeroSetSync = new Lock();

    private int[,]? _currentZeroSetBaseline;

    /// <summary>
    /// Initializes a new instance of the <see cref="PressurePadZeroSetSerializer"/> class.
    /// </summary>
    /// <param name="identifier">The pressure pad device identifier.</param>
    /// <param name="applicationPaths">
    /// The application paths used to derive the default zero set storage directory.
    /// </param>
    public PressurePadZeroSetSerializer(PressurePadIdentifier identifier, IApplicationPaths applicationPaths)
    {
        _DeviceIdentifier = identifier;
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    /// <summary>
    /// Builds the protobuf-net model for the data type once per process, so the first save or load
    /// does not pay for it.
    /// </summary>
    static PressurePadZeroSetSerializer()
    {
        Serializer.PrepareSerializer<PressureZeroSetSerializationData>();
    }

    /// <summary>
    /// Gets the current zero set baseline (thread-safe).
    /// </summary>
    /// <value>Returns null if no baseline has been captured yet.</value>
    public int[,]? CurrentZeroSetBaseline
    {
        // Returns the stored array itself, not a copy, so callers must not modify it if other
        // threads read the baseline.
        get
        {
            using (_zeroSetSync.EnterScope())
            {
                return _currentZeroSetBaseline;
            }
        }
        private set
        {
            using (_zeroSetSync.EnterScope())
            {
                _currentZeroSetBaseline = value;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether a zero set baseline has been captured.
    /// </summary>
    public bool IsZeroSetBaselineCaptured => CurrentZeroSetBaseline is not null;

    /// <summary>
    /// Sets the current zero set baseline.
    /// </summary>
    /// <param name="baseline">The zero set baseline to set.</param>
    public void SetZeroSetBaseline(int[,] baseline)
    {
        CurrentZeroSetBaseline = baseline;
    }

    /// <summary>
    /// Clears the current zero set baseline.
    /// </summary>
    public void ClearZeroSetBaseline()
    {
        CurrentZeroSetBaseline = null;
    }

    /// <summary>
    /// Saves the current zero set baseline to storage.
    /// If no baseline has been captured, this method does nothing.
    /// </summary>
    /// <param name="zeroSetMode">The type of zero set baseline being saved</param>
    /// <param name="basePath">
    /// The base directory path for saving the file.
    /// If null, the default cache location is used.
    /// </param>
    /// <param name="captureMetadata">
    /// A string describing the capture context.
    /// </param>
    /// <returns>The path to the saved file or null if no baseline captured</returns>
    public string? SaveZeroSetBaseline(BaselineCaptureMode zeroSetMode, string? basePath, string captureMetadata)
    {
        // The default path is resolved before taking the lock, so the lock is not held across the
        // application paths lookup.
        basePath ??= GetZeroSetBasePath();

        // The lock is held across the file write so the baseline cannot be replaced or cleared
        // halfway through being saved.
        using (_zeroSetSync.EnterScope())
        {
            if (_currentZeroSetBaseline is null)
            {
                Log.Collect.Warn($"Cannot save zero set baseline for device {_DeviceIdentifier}: no baseline has been captured");
                return null;
            }

            // Exceptions from the write are logged and turned into a null result, unlike the
            // static SaveBaselineToFile, which logs and rethrows.
            try
            {
                if (basePath is not null)
                {
                    var filePath = SaveBaselineToFile(
                        _DeviceIdentifier, _currentZeroSetBaseline, zeroSetMode, basePath, captureMetadata);
                    Log.Collect.Info($"Zero set baseline saved for device {_DeviceIdentifier} to {filePath}");
                    return filePath;
                }

            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, $"Failed to save zero set baseline for device {_DeviceIdentifier}");
                return null;
            }
        }

        // Reached only when no base path could be resolved.
        return null;
    }

    /// <summary>
    /// Restores the zero set baseline from saved storage and updates the CurrentZeroSetBaseline property.
    /// </summary>
    /// <param name="basePath">
    /// The base directory path for reading the file.
    /// If null, the default cache location is used.
    /// </param>
    /// <returns>True if a saved baseline was successfully loaded; False otherwise</returns>
    public bool LoadZeroSetBaseline(string? basePath = null)
    {
        // Default base path to cache directory if not specified
        basePath ??= GetZeroSetBasePath();

        // The lock is held while reading the file so the freshly loaded baseline replaces the
        // current one without another thread seeing a half-applied state.
        using (_zeroSetSync.EnterScope())
        {
            try
            {
                if (basePath is not null)
                {
                    var loadedBaseline = LoadBaselineFromFile(_DeviceIdentifier, basePath);
                    // Null covers a missing file, a device mismatch and a corrupted file that was
                    // deleted; all keep the previous baseline.
                    if (loadedBaseline is null)
                    {
                        Log.Collect.Debug($"No zero set baseline file found for device {_DeviceIdentifier}");
                        return false;
                    }
                    _currentZeroSetBaseline = loadedBaseline;

                }
                // When basePath is null this still reports success without loading anything.
                Log.Collect.Info($"Zero set baseline loaded for device {_DeviceIdentifier}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex, $"Failed to load zero set baseline for device {_DeviceIdentifier}");
                return false;
            }
        }
    }

    /// <summary>
    /// Checks whether a saved zero set baseline exists for this device
    /// </summary>
    /// <param name="basePath">
    /// The base directory path to check.
    /// If null, the default cache location is used.
    /// </param>
    /// <returns>True if a saved baseline exists; False otherwise</returns>
    public bool HasSavedZeroSetBaseline(string? basePath = null)
    {
        basePath ??= GetZeroSetBasePath();
        // Only checks that the file exists; it may still belong to another device or be corrupted,
        // which loading will reveal.
        return basePath is not null && BaselineFileExists(_DeviceIdentifier, basePath);
    }

    /// <summary>
    /// Deletes the saved zero set baseline for this device
    /// </summary>
    /// <param name="basePath">
    /// The base directory path.
    /// If null, the default cache location is used.
    /// </param>
    /// <returns>True if the file was successfully deleted or already did not exist; False on error</returns>
    public bool DeleteSavedZeroSetBaseline(string? basePath = null)
    {
        basePath ??= GetZeroSetBasePath();
        // Returns true when the file was already absent, so callers cannot tell "deleted" from
        // "never saved".
        return basePath is not null && DeleteBaselineFile(_DeviceIdentifier, basePath);
    }

    /// <summary>
    /// Attempts to automatically load a saved zero set baseline on startup
    /// </summary>
    public void TryLoadSavedZeroSetBaseline()
    {
        try
        {
            var directoryPath = GetZeroSetBasePath();
            // Checking for the file first keeps a plain "not found" at debug level, while a load
            // failure after the file was seen is logged as a warning.
            if (HasSavedZeroSetBaseline(directoryPath))
            {
                var loaded = LoadZeroSetBaseline(directoryPath);
                if (loaded)
                {
                    Log.Collect.Info($"Automatically loaded saved zero set baseline for device {_DeviceIdentifier} on startup");
                }
                else
                {
                    Log.Collect.Warn($"Failed to load saved zero set baseline for device {_DeviceIdentifier} on startup");
                }
            }
            else
            {
                Log.Collect.Debug($"No saved zero set baseline found for device {_DeviceIdentifier} on startup");
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Error attempting to load saved zero set baseline for device {_DeviceIdentifier} on startup");
        }
    }

    /// <summary>
    /// Saves the current zero set baseline to a stream
    /// </summary>
    public static void SaveBaselineToStream(Stream stream,
        PressurePadIdentifier deviceIdentifier,
        int[,] baseline,
        BaselineCaptureMode zeroSetType,
        string? captureMetadata = null)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(baseline, nameof(baseline));

        // An array with a zero-length dimension would serialize as empty data, which
        // ConvertFromSerializationData later rejects or cannot round-trip.
        if (baseline.Length == 0)
        {
            throw new ArgumentException("Baseline data is empty", nameof(baseline));
        }

        var data = ConvertToSerializationData(deviceIdentifier, baseline, zeroSetType, captureMetadata);
        Serializer.Serialize(stream, data);
    }

    /// <summary>
    /// Loads a zero set baseline from a stream
    /// </summary>
    /// <returns>Loaded baseline or null if deserialization failed</returns>
    public static int[,]? LoadBaselineFromStream(Stream stream, PressurePadIdentifier deviceIdentifier)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));

        // Unlike LoadBaselineFromFile, protobuf errors here propagate to the caller.
        var loaded = Serializer.Deserialize<PressureZeroSetSerializationData>(stream);
        // Returns null when the stored identifier or type belongs to another device, so one pad's
        // baseline is never applied to a different pad.
        if (!ValidateDeviceMatch(deviceIdentifier, loaded))
        {
            return null;
        }

        return ConvertFromSerializationData(loaded);
    }

    /// <summary>
    /// Saves the current zero set baseline to a file on disk
    /// File is saved with naming pattern: {DeviceId with dots replaced by underscores}.pbuf
    /// </summary>
    public static string SaveBaselineToFile(
        PressurePadIdentifier deviceIdentifier,
        int[,] baseline,
        BaselineCaptureMode zeroSetType,
        string basePath,
        string? captureMetadata = null)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(baseline, nameof(baseline));
        ArgumentNullException.ThrowIfNull(basePath, nameof(basePath));

        if (baseline.Length == 0)
        {
            throw new ArgumentException("Baseline data is empty", nameof(baseline));
        }

        try
        {
            var fileName = GetZeroSetFileName(deviceIdentifier);
            var filePath = Path.Combine(basePath, fileName);


            // Ensure directory exists
            Directory.CreateDirectory(basePath);

            var data = ConvertToSerializationData(deviceIdentifier, baseline, zeroSetType, captureMetadata);

            // FileMode.Create truncates any existing baseline for this device, so each device
            // keeps only its latest save; FileShare.Read lets readers open the file during the
            // write.
            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            Serializer.Serialize(stream, data);

            Log.Collect.Info($"Zero set baseline saved for device {deviceIdentifier} to {filePath}");
            return filePath;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to save zero set baseline for device {deviceIdentifier}");
            // Rethrown after logging, so the caller decides what a failed save means.
            throw;
        }
    }

    /// <summary>
    /// Loads a zero set baseline from a file on disk
    /// </summary>
    /// <returns>Loaded baseline or null if file doesn't exist or validation failed</returns>
    public static int[,]? LoadBaselineFromFile(PressurePadIdentifier deviceIdentifier, string basePath)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(basePath, nameof(basePath));
        try
        {
            var fileName = GetZeroSetFileName(deviceIdentifier);
            var filePath = Path.Combine(basePath, fileName);

            // A missing file is an expected case and returns null rather than throwing.
            if (!File.Exists(filePath))
            {
                Log.Collect.Debug($"No zero set baseline file found for device {deviceIdentifier} at {filePath}");
                return null;
            }

            // FileShare.ReadWrite allows opening while a writer still has the file open with
            // FileShare.Read.
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var loaded = Serializer.Deserialize<PressureZeroSetSerializationData>(stream);

            // A mismatched file is left on disk; only a corrupted file is deleted below.
            if (!ValidateDeviceMatch(deviceIdentifier, loaded))
            {
                Log.Collect.Warn($"Zero set baseline file found but device mismatch for {deviceIdentifier}");
                return null;
            }

            var baseline = ConvertFromSerializationData(loaded);
            Log.Collect.Info($"Zero set baseline loaded for device {deviceIdentifier}");

            return baseline;
        }
        catch (ProtoException ex)
        {
            // Corrupted file - attempt to delete it so it won't interfere with future operations
            var fileName = GetZeroSetFileName(deviceIdentifier);
            var filePath = Path.Combine(basePath, fileName);
            Log.Collect.Warn(ex, $"Zero set baseline file corrupted for device {deviceIdentifier} - deleting corrupted file");
            try
            {
                // A failed delete is logged and swallowed so the load still just reports no
                // baseline.
                File.Delete(filePath);
                Log.Collect.Info($"Corrupted zero set baseline file deleted for device {deviceIdentifier}");
            }
            catch (Exception deleteEx)
            {
                Log.Collect.Error(deleteEx, $"Failed to delete corrupted zero set baseline file for device {deviceIdentifier}");
            }
            return null;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to load zero set baseline for device {deviceIdentifier}");
            return null;
        }
    }

    /// <summary>
    /// Checks if a zero set baseline file exists on disk
    /// </summary>
    public static bool BaselineFileExists(PressurePadIdentifier deviceIdentifier, string basePath)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(basePath, nameof(basePath));

        var fileName = GetZeroSetFileName(deviceIdentifier);
        var filePath = Path.Combine(basePath, fileName);

        return File.Exists(filePath);
    }

    /// <summary>
    /// Loads the serialized zero set data, including its metadata, from a zero set baseline file.
    /// This is useful for displaying information about a saved baseline.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier to validate against</param>
    /// <param name="basePath">The base directory path containing the baseline file</param>
    /// <returns>PressureZeroSetSerializationData with all metadata including CaptureTime, or null if file doesn't exist or device doesn't match</returns>
    public static PressureZeroSetSerializationData? LoadBaselineMetadata(PressurePadIdentifier deviceIdentifier, string basePath)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(basePath, nameof(basePath));

        try
        {
            var fileName = GetZeroSetFileName(deviceIdentifier);
            var filePath = Path.Combine(basePath, fileName);

            if (!File.Exists(filePath))
            {
                Log.Collect.Debug($"No zero set baseline file found for device {deviceIdentifier} at {filePath}");
                return null;
            }

            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var loaded = Serializer.Deserialize<PressureZeroSetSerializationData>(stream);

            if (!ValidateDeviceMatch(deviceIdentifier, loaded))
            {
                Log.Collect.Warn($"Zero set baseline file found but device mismatch for {deviceIdentifier}");
                return null;
            }

            Log.Collect.Debug($"Zero set metadata loaded for device {deviceIdentifier}");
            return loaded;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to load zero set metadata for device {deviceIdentifier}");
            return null;
        }
    }

    public static bool DeleteBaselineFile(PressurePadIdentifier deviceIdentifier, string basePath)
    {
        ArgumentNullException.ThrowIfNull(deviceIdentifier, nameof(deviceIdentifier));
        ArgumentNullException.ThrowIfNull(basePath, nameof(basePath));

        try
        {
            var fileName = GetZeroSetFileName(deviceIdentifier);
            var filePath = Path.Combine(basePath, fileName);
            if (!File.Exists(filePath))
            {
                return true;  // Already deleted or didn't exist
            }

            File.Delete(filePath);
            Log.Collect.Info($"Zero set baseline deleted for device {deviceIdentifier}");
            return true;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to delete zero set baseline for device {deviceIdentifier}");
            return false;
        }
    }

    // ===================================================================================
    // PRIVATE HELPERS
    // ===================================================================================

    /// <summary>
    /// Generates a consistent file name for the zero set baseline
    /// </summary>
    private static string GetZeroSetFileName(PressurePadIdentifier deviceIdentifier)
    {
        // Sanitize device ID for filesystem (replace dots)
        var deviceId = deviceIdentifier.ToStringId().Replace(".", "_");
        return $"{deviceId}{ZeroSetFileExtension}";
    }

    /// <summary>
    /// Converts PressurePadZeroSet baseline and capture mode to serializable format
    /// </summary>
    private static PressureZeroSetSerializationData ConvertToSerializationData(
        PressurePadIdentifier deviceIdentifier,
        int[,] baseline,
        BaselineCaptureMode baselineMode,
        string? captureMetadata)
    {
        var totalLines = baseline.GetLength(0);
        var linesPerDevice = baseline.GetLength(1);

        // Flattened in row-major order: element [i, j] goes to index i * linesPerDevice + j. For a
        // 3 x 4 array, [2, 1] is stored at index 9.
        var baselineArray = new int[totalLines * linesPerDevice];
        for (var i = 0; i < totalLines; i++)
        {
            for (var j = 0; j < linesPerDevice; j++)
            {
                baselineArray[i * linesPerDevice + j] = baseline[i, j];
            }
        }

        return new PressureZeroSetSerializationData
        {
            SerializationVersion = CurrentSerializationVersion,
            DeviceIdentifier = deviceIdentifier.Identifier,
            DeviceType = (int)deviceIdentifier.Type,
            Rows = totalLines,
            Columns = linesPerDevice,
            BaselineData = baselineArray,
            CaptureTime = DateTime.UtcNow,
            ZeroSetType = (int)baselineMode,
            CaptureMetadata = captureMetadata
        };
    }

    /// <summary>
    /// Converts serialization format back to 2D array
    /// </summary>
    private static int[,] ConvertFromSerializationData(PressureZeroSetSerializationData data)
    {
        // Rows and columns both zero is rejected, but only one being zero passes if the data
        // length is also zero.
        if (data.BaselineData is null || data is null || data.Rows == 0 && data.Columns == 0)
        {
            throw new InvalidOperationException("Baseline data is null in serialization data");
        }

        // Guards the index arithmetic below: without it, a short array would throw out of range
        // and a long one would be silently truncated.
        if (data.BaselineData.Length != data.Rows * data.Columns)
        {
            throw new InvalidOperationException("Baseline data size mismatch with declared dimensions");
        }

        var baseline = new int[data.Rows, data.Columns];
        for (var i = 0; i < data.Rows; i++)
        {
            for (var j = 0; j < data.Columns; j++)
            {
                // Inverse of the row-major flattening in ConvertToSerializationData, using the
                // stored column count as stride.
                baseline[i, j] = data.BaselineData[i * data.Columns + j];
            }
        }

        return baseline;
    }

    /// <summary>
    /// Validates device identifier matches
    /// </summary>
    private static bool ValidateDeviceMatch(PressurePadIdentifier deviceIdentifier, PressureZeroSetSerializationData data)
    {
        // The identifier is compared case-insensitively, but the type must match exactly.
        var identifierMatches = string.Equals(deviceIdentifier.Identifier, data.DeviceIdentifier, StringComparison.OrdinalIgnoreCase);
        var typeMatches = (int)deviceIdentifier.Type == data.DeviceType;

        if (identifierMatches && typeMatches)
        {
            return true;
        }

        Log.Collect.Warn(
            $"Device mismatch: Expected {deviceIdentifier.Type}.{deviceIdentifier.Identifier}, " +
            $"Found {(PressurePadDeviceType)data.DeviceType}.{data.DeviceIdentifier}");

        return false;
    }

    private string? GetZeroSetBasePath()
    {
        return GetDefaultZeroSetBasePath(_applicationPaths);
    }

    public static string? GetDefaultZeroSetBasePath(IApplicationPaths applicationPaths)
    {
        ArgumentNullException.ThrowIfNull(applicationPaths, nameof(applicationPaths));
        // The default location is the "ZeroSet" subfolder of the application cache directory; it
        // is never null despite the nullable return.
        return Path.Combine(applicationPaths.CacheDir.FullName, "ZeroSet");
    }
}
