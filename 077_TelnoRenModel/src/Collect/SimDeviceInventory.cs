/*
 * Keeps the fabricated sim device registrations for force plates and pressure pads in two
 * in-memory lists and a JSON file in the settings directory. The file is read on the first request
 * only. Each layout request expands the sensor plate version and station count into one required
 * kind per slot. Each slot then reuses a stored entry of that kind or mints a new one with a
 * random serial and a letter label, and the file is saved whenever something was minted. A file
 * that cannot be parsed, or that has another schema version, is moved to a timestamped backup and
 * the inventory starts empty. Every public member takes the same lock, and the private helpers
 * rely on it being held.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;

using MotionCatalyst.Logging;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Collect;

/// <summary>
/// Persistent, headless owner of fabricated sim device registrations.
/// Tracks <see cref="SimDeviceEntry"/> instances for both force plates and pressure pads,
/// persisted in SimDevices.json in the settings directory. Kind- and model-aware.
/// </summary>
public sealed class SimDeviceInventory : ISimDeviceInventory
{
    /// <summary>
    /// A stored file whose version differs from this one is backed up and discarded rather than
    /// migrated.
    /// </summary>
    private const int SchemaVersion = 1;
    private const string FileName = "SimDevices.json";
    /// <summary>
    /// How many random serials Mint tries before it gives up and throws.
    /// </summary>
    private const int MintMaxAttempts = 8;

    private readonly string _filePath;
    /// <summary>
    /// Passed to SimSerialBuilder.Build on each mint attempt. The default returns 8 fresh
    /// cryptographic random bytes per call.
    /// </summary>
    private readonly Func<byte[]> _randomBytes;
    /// <summary>
    /// Set before the file is read, so a failed load is not retried on later calls.
    /// </summary>
    private bool _loaded;
    private readonly object _lock = new();
    /// <summary>
    /// Entries minted here get their list position as Index, because Mint uses the list count.
    /// Loaded entries keep the index stored in the file.
    /// </summary>
    private List<SimDeviceEntry> _forcePlates = [];
    private List<SimDeviceEntry> _pressurePads = [];

    public SimDeviceInventory(IApplicationPaths paths, Func<byte[]>? randomBytes = null)
    {
        ArgumentNullException.ThrowIfNull(paths);
        _filePath = Path.Combine(paths.SettingsDir.FullName, FileName);
        _randomBytes = randomBytes ?? (() => System.Security.Cryptography.RandomNumberGenerator.GetBytes(8));
    }

    public IReadOnlyList<SimDeviceEntry> GetForcePlatesForLayout(
        ISensorPlateVersion version,
        int numStations)
    {
        ArgumentNullException.ThrowIfNull(version);
        lock (_lock)
        {
            EnsureLoaded();
            // The kinds come out station by station, with one kind per slot, and the returned
            // entries follow the same order.
            var requiredKinds = BuildRequiredForcePlateKinds(version, numStations);
            return AssignEntries(requiredKinds, DeviceClass.ForcePlate);
        }
    }

    public IReadOnlyList<SimDeviceEntry> GetPressurePadsForLayout(
        ISensorPlateVersion version,
        int numStations)
    {
        ArgumentNullException.ThrowIfNull(version);
        lock (_lock)
        {
            EnsureLoaded();
            var requiredKinds = BuildRequiredPressurePadKinds(version, numStations);
            return AssignEntries(requiredKinds, DeviceClass.PressurePad);
        }
    }

    public int LookupForcePlateIndex(string serial)
    {
        lock (_lock)
        {
            EnsureLoaded();
            // An unknown serial yields 0.
            return _forcePlates.FirstOrDefault(e => e.Serial == serial)?.Index ?? 0;
        }
    }

    public int LookupPressurePadIndex(string serial)
    {
        lock (_lock)
        {
            EnsureLoaded();
            return _pressurePads.FirstOrDefault(e => e.Serial == serial)?.Index ?? 0;
        }
    }

    /// <summary>
    /// Erase the persisted sim inventory and clear the in-memory lists. Intended to be
    /// called once after login: the service is a singleton scoped to that logged-in user's
    /// DI graph but is demand-resolved on later layout applies, so clearing in-memory state
    /// alone is not enough — the stale file must go before the new user's devices are minted.
    /// </summary>
    public void ResetInventory()
    {
        lock (_lock)
        {
            _forcePlates.Clear();
            _pressurePads.Clear();
            // Marking the inventory loaded stops a later EnsureLoaded from reading the file back
            // if the delete below fails.
            _loaded = true;
            try
            {
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
            }
            catch (IOException ex)
            {
                // The in-memory lists stay empty. A leftover file is replaced wholesale by the
                // next save.
                Log.Collect.Warn(ex, "Failed to delete sim device inventory file during reset");
            }
        }
    }

    /// <summary>
    /// Suppose the inventory holds only kind K at index 0 and [K, K, L] is requested. Slot one
    /// reuses index 0. Slot two finds no unused K and mints index 1, "Plate B". Slot three mints
    /// index 2, "Plate C". The file is then saved once.
    /// </summary>
    private List<SimDeviceEntry> AssignEntries(
        List<SimDeviceKind> requiredKinds,
        DeviceClass cls)
    {
        var result = new List<SimDeviceEntry>(requiredKinds.Count);
        // Track indices assigned within THIS call (not persisted) so same-kind duplicates get distinct indices.
        var usedThisCall = new HashSet<int>();

        bool dirty = false;
        var entries = cls == DeviceClass.ForcePlate ? _forcePlates : _pressurePads;

        foreach (var kind in requiredKinds)
        {
            // Null kinds are skipped, so the result can be shorter than requiredKinds.
            if (kind == null!)
                continue;

            // Find an inventory entry with matching kind whose index hasn't already been
            // assigned within this call (avoids two same-kind slots binding to the same registration).
            var reuse = entries.FirstOrDefault(e => e.Kind == kind && !usedThisCall.Contains(e.Index));

            SimDeviceEntry entry;
            if (reuse != null)
            {
                entry = reuse;
            }
            else
            {
                entry = Mint(cls, kind);
                dirty = true;
            }

            usedThisCall.Add(entry.Index);
            result.Add(entry);
        }

        // Reusing entries alone never touches the disk.
        if (dirty)
        {
            SaveBestEffort();
        }

        return result;
    }

    private static List<SimDeviceKind> BuildRequiredForcePlateKinds(
        ISensorPlateVersion version,
        int numStations)
    {
        // A version with no force plates yields no entries, whatever the station count.
        int numFpsPerStation = version.NumForcePlates;
        if (numFpsPerStation == 0)
        {
            return [];
        }

        // A station count of zero or less counts as one station. For example, 2 stations with 2
        // plates each gives four kinds in the order slot 0, slot 1, slot 0, slot 1.
        int stationsClamped = Math.Max(1, numStations);
        var required = new List<SimDeviceKind>(stationsClamped * numFpsPerStation);
        for (int station = 0; station < stationsClamped; station++)
        {
            for (int positionIndex = 0; positionIndex < numFpsPerStation; positionIndex++)
            {
                required.Add(SimDeviceKindHelpers.KindForForcePlateSlot(version, positionIndex));
            }
        }
        return required;
    }

    private static List<SimDeviceKind> BuildRequiredPressurePadKinds(
        ISensorPlateVersion version,
        int numStations)
    {
        if (version.PressurePad == null)
        {
            return [];
        }

        // A version that has a pressure pad but reports zero or fewer pads still yields one pad
        // per station.
        int numPadsPerStation = version.NumPressurePads > 0 ? version.NumPressurePads : 1;
        int stationsClamped = Math.Max(1, numStations);
        var required = new List<SimDeviceKind>(stationsClamped * numPadsPerStation);
        for (int station = 0; station < stationsClamped; station++)
        {
            for (int padIndex = 0; padIndex < numPadsPerStation; padIndex++)
            {
                required.Add(SimDeviceKindHelpers.KindForPressurePadSlot(version, padIndex));
            }
        }
        return required;
    }

    private SimDeviceEntry Mint(DeviceClass cls, SimDeviceKind kind)
    {
        var entries = cls == DeviceClass.ForcePlate ? _forcePlates : _pressurePads;
        // Uniqueness is checked only against entries of the same device class.
        var existingSerials = entries.Select(e => e.Serial).ToHashSet();

        string? serial = null;
        for (int attempt = 0; attempt < MintMaxAttempts; attempt++)
        {
            var candidate = SimSerialBuilder.Build(kind, _randomBytes);
            if (!existingSerials.Contains(candidate))
            {
                serial = candidate;
                break;
            }
        }

        if (serial == null)
        {
            throw new InvalidOperationException(
                $"Failed to mint unique sim serial for kind {kind} after {MintMaxAttempts} attempts " +
                $"(existing inventory contains {existingSerials.Count} entries)");
        }

        // The new index is the count before adding, so labels follow minting order: the first
        // plate is index 0, "Plate A".
        var index = entries.Count;
        var label = NextLabel(cls, index);
        var entry = new SimDeviceEntry(index, label, kind, serial);
        entries.Add(entry);
        return entry;
    }

    private static string NextLabel(DeviceClass cls, int n)
    {
        var letters = IndexToLetters(n);
        return cls == DeviceClass.ForcePlate ? $"Plate {letters}" : $"Pad {letters}";
    }

    /// <summary>
    /// Bijective base-26. For 27: 27 % 26 = 1 gives 'B', and remaining becomes 27 / 26 - 1 = 0.
    /// Then 0 % 26 = 0 gives 'A' at the front, and remaining becomes -1. The result is "AB". For 26
    /// the result is "AA".
    /// </summary>
    private static string IndexToLetters(int n)
    {
        // 0→A, 25→Z, 26→AA, 27→AB, …
        var sb = new System.Text.StringBuilder();
        int remaining = n;
        do
        {
            sb.Insert(0, (char)('A' + remaining % 26));
            remaining = remaining / 26 - 1;
        }
        while (remaining >= 0);
        return sb.ToString();
    }

    // ── Persistence ──────────────────────────────────────────────────────────

    private void EnsureLoaded()
    {
        if (_loaded)
        {
            return;
        }

        // The flag is set before reading, so an unreadable or corrupt file is handled once per
        // instance.
        _loaded = true;
        LoadFromDisk();
    }

    private void LoadFromDisk()
    {
        // A missing file leaves both lists empty.
        if (!File.Exists(_filePath))
        {
            return;
        }

        string json;
        try
        {
            json = File.ReadAllText(_filePath);
        }
        catch (IOException ex)
        {
            // A read failure leaves the file where it is. The next save overwrites it.
            Log.Collect.Warn(ex, "Failed to read sim device inventory file; starting fresh");
            return;
        }

        SimDeviceInventoryJson? dto;
        try
        {
            dto = JsonSerializer.Deserialize<SimDeviceInventoryJson>(json, JsonOptions);
        }
        catch (JsonException)
        {
            BackupAndReset("Sim device inventory file corrupt; backed up and starting fresh");
            return;
        }

        if (dto == null)
        {
            BackupAndReset("Sim device inventory file deserialized to null; backed up and starting fresh");
            return;
        }

        if (dto.Version != SchemaVersion)
        {
            BackupAndReset($"Sim device inventory schema version {dto.Version} unknown; backed up and starting fresh");
            return;
        }

        // Entries are taken as stored; a bad kind string or a missing list moves the file aside
        // like any other unreadable file.
        try
        {
            // Both lists are built into locals before either field is assigned, so a bad entry in
            // one list cannot leave the two fields out of step.
            var forcePlates = dto.ForcePlates.Select(FromJson).ToList();
            var pressurePads = dto.PressurePads.Select(FromJson).ToList();
            _forcePlates = forcePlates;
            _pressurePads = pressurePads;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            // A bad kind string throws FormatException from SimDeviceKind.Parse. A null list or a
            // null kind throws ArgumentNullException, which the ArgumentException filter also
            // catches.
            BackupAndReset("Sim device inventory file has unreadable entries; backed up and starting fresh");
        }
    }

    private void BackupAndReset(string logMessage)
    {
        Log.Collect.Warn(logMessage);

        try
        {
            // The compact UTC timestamp gives backups made in different seconds distinct names.
            // With overwrite set, a second backup within the same second replaces the first.
            var timestamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ");
            var bakPath = $"{_filePath}.bak-{timestamp}";
            File.Move(_filePath, bakPath, overwrite: true);
        }
        catch (IOException ex)
        {
            // The lists are cleared even when the move fails, so the file's entries are not used.
            Log.Collect.Warn(ex, "Failed to rename corrupt sim device inventory file; it will be overwritten on next save");
        }

        _forcePlates = [];
        _pressurePads = [];
    }

    /// <summary>
    /// If the write fails, the minted entries stay in memory for this instance, but they are not on
    /// disk for the next run.
    /// </summary>
    private void SaveBestEffort()
    {
        try
        {
            var dto = new SimDeviceInventoryJson
            {
                Version = SchemaVersion,
                ForcePlates = _forcePlates.Select(ToJson).ToList(),
                PressurePads = _pressurePads.Select(ToJson).ToList()
            };

            var json = JsonSerializer.Serialize(dto, JsonOptions);

            // CreateDirectory does nothing when the directory already exists.
            var directory = Path.GetDirectoryName(_filePath)!;
            Directory.CreateDirectory(directory);

            DurableFileWrite.WriteAllText(_filePath, json);
        }
        catch (IOException ex)
        {
            Log.Collect.Warn(ex, "Failed to save sim device inventory; in-memory state is intact");
        }
    }

    /// <summary>
    /// SimDeviceKind.Parse throws FormatException for a kind string without a non-empty family and
    /// model tag around a slash.
    /// </summary>
    private static SimDeviceEntry FromJson(SimDeviceEntryJson j) =>
        new(j.Index, j.Label, SimDeviceKind.Parse(j.Kind), j.Serial);

    /// <summary>
    /// Kind is written as "Family/ModelTag" through SimDeviceKind.ToString, which is the form Parse
    /// reads back.
    /// </summary>
    private static SimDeviceEntryJson ToJson(SimDeviceEntry e) => new()
    {
        Index = e.Index,
        Label = e.Label,
        Kind = e.Kind.ToString(),
        Serial = e.Serial
    };

    /// <summary>Whether a plate-class or pad-class device is being requested.</summary>
    private enum DeviceClass
    {
        ForcePlate,
        PressurePad
    }

    /// <summary>
    /// The property names are also pinned by JsonPropertyName on the DTOs, so the naming policy
    /// does not change the file's keys.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

/// <summary>On-disk shape of the sim device inventory file.</summary>
internal sealed class SimDeviceInventoryJson
{
    /// <summary>
    /// A file without this key deserializes to version 0, which does not match SchemaVersion and
    /// triggers a backup.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; set; }

    /// <summary>
    /// When the key is absent this stays an empty list. An explicit null in the file makes the
    /// loader's Select throw, which leads to a backup.
    /// </summary>
    [JsonPropertyName("forcePlates")]
    public List<SimDeviceEntryJson> ForcePlates { get; set; } = [];

    [JsonPropertyName("pressurePads")]
    public List<SimDeviceEntryJson> PressurePads { get; set; } = [];
}

/// <summary>On-disk shape of one sim device entry. <c>Kind</c> is stored as its canonical string.</summary>
internal sealed class SimDeviceEntryJson
{
    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("label")]
    public string Label { get; set; } = string.Empty;

    [JsonPropertyName("kind")]
    public string Kind { get; set; } = string.Empty;

    [JsonPropertyName("serial")]
    public string Serial { get; set; } = string.Empty;
}
