using System.Linq;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Extension method on the HardwareSettings
/// </summary>
public static class HardwareSettingsExtensionMethods
{
    /// <summary>
    /// Add to the collection if no other item with this id already exists
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool AddIfNotExists(this HardwareSettings hwSettings, AudioDeviceSettings s)
    {
        // The settings object is passed as an identifier through an implicit conversion, so a
        // match means an entry with the same string id is already present.
        if (hwSettings.AudioDeviceSettingsExists(s))
        {
            return false;
        }

        // The list is rebuilt instead of appended in place, so the property gets a new list and
        // holders of the old one never see the change.
        var cpy = new System.Collections.Generic.List<AudioDeviceSettings>();
        // This filter drops entries with the new id, but the check above has already returned
        // false for any such entry, so it drops nothing here.
        cpy.AddRange(hwSettings.AudioDevices.Where(pad => !pad.Id.Equals(s.Id)));
        cpy.Add(s);
        hwSettings.AudioDevices = cpy;
        return true;
    }

    /// <summary>
    /// Add to the collection if no other item with this id already exists
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool AddIfNotExists(this HardwareSettings hwSettings, LaunchMonitorDeviceSettings s)
    {
        // The launch monitor settings convert implicitly to an identifier through their string id
        // before the comparison.
        if (LaunchMonitorSettingsExists(hwSettings, s))
        {
            return false;
        }

        var cpy = new System.Collections.Generic.List<LaunchMonitorDeviceSettings>();
        cpy.AddRange(hwSettings.LaunchMonitors.Where(pad => !pad.Id.Equals(s.Id)));
        cpy.Add(s);
        hwSettings.LaunchMonitors = cpy;
        return true;
    }

    /// <summary>
    /// Add to the collection if no other item with this id already exists
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool AddIfNotExists(this HardwareSettings hwSettings, PressurePadDeviceSettings s)
    {
        // The pressure pad settings convert implicitly to an identifier, so a match is on the
        // string id alone.
        if (PressurePadSettingsExists(hwSettings, s))
        {
            return false;
        }

        var cpy = new System.Collections.Generic.List<PressurePadDeviceSettings>();
        cpy.AddRange(hwSettings.PressurePads.Where(pad => !pad.Id.Equals(s.Id)));
        cpy.Add(s);
        hwSettings.PressurePads = cpy;
        return true;
    }

    /// <summary>
    /// Add to the collection if no other item with this id already exists
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="s"></param>
    /// <returns></returns>
    public static bool AddIfNotExists(this HardwareSettings hwSettings, ForcePlateDeviceSettings s)
    {
        // The force plate settings convert implicitly to an identifier before the existence check.
        if (ForcePlateSettingsExists(hwSettings, s))
        {
            return false;
        }

        var cpy = new System.Collections.Generic.List<ForcePlateDeviceSettings>();
        cpy.AddRange(hwSettings.ForcePlates.Where(pad => !pad.Id.Equals(s.Id)));
        cpy.Add(s);
        hwSettings.ForcePlates = cpy;
        return true;
    }

    /// <summary>
    /// Remove a force plate settings from this settings object
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="forcePlateIdentifier"></param>
    public static void Remove(this HardwareSettings hwSettings, ForcePlateIdentifier forcePlateIdentifier)
    {
        // Matching uses the settings' Equals against the identifier, so every entry with that
        // string id is removed, and none if there is no match.
        hwSettings.ForcePlates.RemoveAll(item => item.Equals(forcePlateIdentifier));
    }

    /// <summary>
    /// Remove a pressure pad settings from this settings object
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="pressurePadIdentifier"></param>
    public static void Remove(this HardwareSettings hwSettings, PressurePadIdentifier pressurePadIdentifier)
    {
        hwSettings.PressurePads.RemoveAll(item => item.Equals(pressurePadIdentifier));
    }

    /// <summary>
    /// Get or create settings from id
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="forcePlateId"></param>
    /// <returns></returns>
    public static ForcePlateDeviceSettings GetOrCreateForcePlateSettings(this HardwareSettings hwSettings,
        ForcePlateIdentifier forcePlateId)
    {
        // ToList is taken before the count checks so the lookup runs once and matches are counted
        // exactly.
        var matching = hwSettings.ForcePlates.Where(plate => plate.Equals(forcePlateId)).ToList();
        if (matching.Count == 0)
        {
            // neither exists, add new one
            var s = new ForcePlateDeviceSettings(forcePlateId);
            // The new entry is added to the existing list in place, unlike AddIfNotExists, which
            // swaps in a new list.
            hwSettings.ForcePlates.Add(s);
            return s;
        }

        // Duplicate ids are treated as corrupt settings and throw rather than return one of the
        // matches.
        if (matching.Count != 1)
        {
            throw new System.ArgumentException(
                $"there are multiple force plate in HardwareSettings with the same ID {forcePlateId}");
        }

        return matching[0]; // exists, return
    }

    /// <summary>
    /// Get settings from id
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="forcePlateId"></param>
    /// <returns></returns>
    public static ForcePlateDeviceSettings GetForcePlateSettings(this HardwareSettings hwSettings,
        ForcePlateIdentifier forcePlateId)
    {
        // Unlike GetOrCreateForcePlateSettings, a missing id throws instead of creating an entry.
        var settings = hwSettings.ForcePlates.Where(plate => plate.Equals(forcePlateId)).ToList();
        if (settings.Count == 0)
        {
            throw new System.ArgumentException(
                $"No force plate found in HardwareSettings with ID {forcePlateId}");
        }

        if (settings.Count != 1)
        {
            throw new System.ArgumentException(
                $"there are multiple force plate in HardwareSettings with the same ID {forcePlateId}");
        }

        return settings[0];
    }

    /// <summary>
    /// Get or create settings from id
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="pressurePadId"></param>
    /// <returns></returns>
    public static PressurePadDeviceSettings GetOrCreatePressurePadSettings(this HardwareSettings hwSettings,
        PressurePadIdentifier pressurePadId)
    {
        // Same get-or-create rule as for force plates: none creates one, exactly one returns it,
        // more than one throws.
        var matching = hwSettings.PressurePads.Where(plate => plate.Equals(pressurePadId)).ToList();
        if (matching.Count == 0)
        {
            // neither exists, add new one
            var s = new PressurePadDeviceSettings(pressurePadId);
            hwSettings.PressurePads.Add(s);
            return s;
        }

        if (matching.Count != 1)
        {
            throw new System.ArgumentException(
                $"there are multiple pressure pads in HardwareSettings with the same ID {pressurePadId}");
        }

        return matching.First(); // exists, return
    }


    /// <summary>
    /// Get or create settings from id
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="id"></param>
    /// <param name="created"></param>
    /// <returns></returns>
    public static LaunchMonitorDeviceSettings GetOrCreateLaunchMonitorSettings(this HardwareSettings hwSettings, LaunchMonitorIdentifier id, out bool created)
    {
        // The created flag tells the caller whether a new entry was added to LaunchMonitors.
        var matching = hwSettings.LaunchMonitors.Where(plate => plate.Equals(id)).ToList();
        if (matching.Count == 0)
        {
            // neither exists, add new one
            var s = new LaunchMonitorDeviceSettings(id);
            hwSettings.LaunchMonitors.Add(s);
            created = true;
            return s;
        }

        if (matching.Count != 1)
        {
            throw new System.ArgumentException(
                $"there are multiple pressure pads in HardwareSettings with the same ID {id}");
        }

        created = false;
        return matching.First(); // exists, return
    }

    /// <summary>
    /// Get settings from id
    /// </summary>
    /// <param name="hwSettings"></param>
    /// <param name="pressurePadId"></param>
    /// <returns></returns>
    public static PressurePadDeviceSettings GetPressurePadSettings(this HardwareSettings hwSettings,
        PressurePadIdentifier pressurePadId)
    {
        // Zero or several matches both throw ArgumentException, and only a single match is
        // returned.
        var settings = hwSettings.PressurePads.Where(plate => plate.Equals(pressurePadId)).ToList();
        if (settings.Count == 0)
        {
            throw new System.ArgumentException($"No pressure pad found in HardwareSettings with ID {pressurePadId}");
        }

        if (settings.Count != 1)
        {
            throw new System.ArgumentException(
                $"there are multiple pressure pads in HardwareSettings with the same ID {pressurePadId}");
        }

        return settings[0];
    }

    /// <summary>
    /// Entries match the identifier through their Equals, which compares string ids.
    /// </summary>
    private static bool ForcePlateSettingsExists(this HardwareSettings hwSettings, ForcePlateIdentifier id)
    {
        return hwSettings.ForcePlates.Any(v => v.Equals(id));
    }

    private static bool PressurePadSettingsExists(this HardwareSettings hwSettings, PressurePadIdentifier id)
    {
        return hwSettings.PressurePads.Any(v => v.Equals(id));
    }

    private static bool LaunchMonitorSettingsExists(this HardwareSettings hwSettings, LaunchMonitorIdentifier id)
    {
        return hwSettings.LaunchMonitors.Any(v => v.Equals(id));
    }

    private static bool AudioDeviceSettingsExists(this HardwareSettings hwSettings, AudioDeviceIdentifier id)
    {
        return hwSettings.AudioDevices.Any(v => v.Equals(id));
    }
}
