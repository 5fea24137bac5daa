/*
 * Serves force plate samples from a recorded take instead of a live device, building on a take
 * playback base class that supplies the clock and the playback driver. The constructor fixes the
 * force data and its version. The address, type and identifier are recomputed on each access from
 * the driver's sensor plate version. Read packs the frames the base selects for its clock into a
 * sample list tagged with that version and identifier.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Time;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Collect;

public sealed class ForcePlateStreamerTakeDriven : StreamerTakeDrivenBase<RawForceSample>, IForcePlateStreamer
{
    private readonly ForceData _forceData;
    private readonly ForcePlateDataVersion _forceDataVersion;
    private bool _isDeviceConnected;

    public ForcePlateStreamerTakeDriven(IPrecisionClockFactory clockFactory, ITakePlaybackDriver takePlaybackDriver, ForceData forceData):
        base(clockFactory, takePlaybackDriver)
    {
        ArgumentNullException.ThrowIfNull(clockFactory, nameof(clockFactory));
        _forceData = forceData ?? throw new ArgumentNullException(nameof(forceData));
        // The field starts false, so this first assignment passes the change check and writes the
        // connected log entry.
        IsDeviceConnected = true;
        _forceDataVersion = forceData.Version;
    }
    
    public new ForcePlateAddress Address => new(_takePlaybackDriver.TakeFilePath.FullName ?? "", DeviceType);
    
    public new ForcePlateDeviceType DeviceType => _takePlaybackDriver.SensorPlateVersion?.ForcePlate?.MeasurementDeviceType ?? default;
    
    /// <summary>
    /// Null when the take has no force plate entry; otherwise a fixed device name paired with that
    /// plate's measurement device type.
    /// </summary>
    public new ForcePlateIdentifier? Identifier => _takePlaybackDriver.SensorPlateVersion?.ForcePlate != null
        ? new("Take Driven Force Plate Device 001", _takePlaybackDriver.SensorPlateVersion.ForcePlate.MeasurementDeviceType)
        : null;
    
    public new bool IsDeviceConnected
    {
        get => _isDeviceConnected;
        set
        {
            if (_isDeviceConnected == value)
                return;
            Log.Collect.Debug($"{Identifier} connected state: {value}");
            _isDeviceConnected = value;
        }
    }
    /// <inheritdoc/>
    public new bool Ready => _takePlaybackDriver != null;

    /// <inheritdoc/>
    public new ZeroLevelMethod ZeroLevelMethod => ZeroLevelMethod.Standby;

    /// <inheritdoc/>
    public new RawForceSampleList? Read(TimeSpan timeout)
    {
        // Until the base has a clock there is nothing to select frames against, so the read yields
        // null.
        if (Clock == null)
            return null;
        var frame = GetFrames(Clock);
        return new RawForceSampleList(_forceDataVersion, Identifier, frame);
    }

    protected override IReadOnlyList<RawForceSample> GetRawFrames()
    {
        // Copies the take's frames into a new read-only list on every call.
        return _forceData.GetFrames().AsEnumerable().ToList().AsReadOnly();
    }
    
    
}
