using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using System;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Linq;

namespace MelraLin.Collect.ForcePlate;

/// <summary>
/// Handles serialization for a particular force plate device, including getting informatiom from
/// and updating control settings.
/// </summary>
public sealed class ForcePlateZeroLevelSerializer
{
    /// <summary>
    /// The settings object is written to disk after each change to the zero-level list, so every
    /// edit is persisted straight away.
    /// </summary>
    private readonly HardwareSettings _hwSettings;
    private readonly ForcePlateIdentifier _id;
    private readonly ForcePlateDeviceSettings _settings;

    private ForcePlateZeroLevelInfo _currentZeroLevel;
    private readonly object _zeroLevelForDevicesSync = new();

    /// <summary>
    /// Constructor for a particular force plate device's controller.
    /// </summary>
    public ForcePlateZeroLevelSerializer(
        ForcePlateIdentifier id,
        ForcePlateDeviceSettings settings,
        HardwareSettings hwSettings)
    {
        _id = id;
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _hwSettings = hwSettings ?? throw new ArgumentNullException(nameof(hwSettings));
    }

    /// <summary>
    /// The most recently-created zero level for the associated device.
    /// </summary>
    public ForcePlateZeroLevelInfo CurrentZeroLevel
    {
        get => _currentZeroLevel;
        private set => _currentZeroLevel = value;
    }

    /// <summary>
    /// Saves the <paramref name="zeroSetFrame"/> to the settings as the zero level
    /// for the assigned device.
    /// </summary>
    /// <param name="zeroSetFrame">Average/resting values in each channel with no person on the force plate.</param>
    public void SetStoredZeroLevelForDevice(RawForceZeroFrame zeroSetFrame)
    {
        // The lock covers the whole remove, save, add and save sequence so that concurrent writers
        // cannot leave two entries for one device.
        lock (_zeroLevelForDevicesSync)
        {
            // Every entry matching this device is removed, so re-storing a zero level replaces it
            // rather than adding duplicates.
            _settings.ZeroLevelForDevices.RemoveAll(z => z.Equals(_id));
            // The removal is saved before the null check, so passing null clears the stored zero
            // level on disk as well as in memory.
            _hwSettings.Save();
            if (zeroSetFrame is null)
            {
                // Zero settings have been reset.
                CurrentZeroLevel = null;
                return;
            }

            var zeroLevel = new ForcePlateZeroLevelInfoForSettings(
                DateTime.UtcNow,
                new(zeroSetFrame),
                _id);
            _settings.ZeroLevelForDevices.Add(zeroLevel);
            _hwSettings.Save();

            var values = string.Join(", ", zeroSetFrame.ChannelIndices.Select(i => $"[{i}: {zeroSetFrame[i]:0.00}]"));
            Log.Collect.Debug($"Stored new zero level. DeviceId [{_id}], values: [ {values} ]");

            // CurrentZeroLevel takes the timestamp and device identity from the stored entry, so
            // the in-memory value matches what was saved.
            CurrentZeroLevel = new(zeroLevel.LastEditedUtc, zeroSetFrame, zeroLevel.DeviceId, zeroLevel.DeviceType);
        }
    }

    /// <summary>
    /// Gets the recently-stored zero level from storage (settings).
    /// </summary>
    public ForcePlateZeroLevelInfo TryGetStoredZeroLevel()
    {
        ForcePlateZeroLevelInfoForSettings? foundZeroLevel;
        lock (_zeroLevelForDevicesSync)
        {
            // The lock covers only the list lookup; building the frame from the found entry
            // happens outside it.
            foundZeroLevel = _settings.ZeroLevelForDevices.FirstOrDefault(z => z.Equals(_id));
        }
        if (foundZeroLevel is null)
        {
            return null;
        }
        // Stored channel values are narrowed to float, keyed by channel index, to rebuild the
        // frame in the same shape the helper averages.
        var frame = new RawForceZeroFrame(foundZeroLevel.ZeroData.ZeroValues.ToDictionary(channelZeroValue => channelZeroValue.Channel, val => (float)val.Value));
        return new(foundZeroLevel.LastEditedUtc, frame, foundZeroLevel.DeviceId, foundZeroLevel.DeviceType);
    }

    /// <summary>
    /// Updates the <see cref="CurrentZeroLevel"/> value by retrieving the most recent from
    /// the settings file.
    /// </summary>
    public void UpdateCurrent()
    {
        // A null here means nothing is stored for this device, and CurrentZeroLevel becomes null.
        CurrentZeroLevel = TryGetStoredZeroLevel();
    }
}
