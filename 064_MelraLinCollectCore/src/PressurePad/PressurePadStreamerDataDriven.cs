using System;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Text;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
///     A pressure pad streamer that plays back the samples of a data source (fake and simulated
///     devices). Recorded samples are already calibrated, so no definition file is needed.
/// </summary>
public sealed class PressurePadStreamerDataDriven : StreamerDataDriven<RawPressureSample>, IPressurePadStreamer
{
    private readonly PressurePadDeviceType _deviceType;
    private bool _isDisposed;

    public PressurePadStreamerDataDriven(
        PressurePadDeviceType deviceType,
        DataSource<RawPressureSample> data,
        PressurePadIdentifier identifier,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory)
        : base(data, clockFactory, timerFactory)
    {
        ArgumentNullException.ThrowIfNull(identifier);

        _deviceType = deviceType;
        Identifier = identifier;
        Address = new PressurePadAddress(identifier.Identifier, deviceType);
    }

    public event Action<PPDeviceState> StateChanged;

    public event PressurePadDeviceErrorEventHandler Error
    {
        // Playback never reports device errors.
        add { }
        remove { }
    }

    /// <inheritdoc cref="IPressurePadStreamer.Name" />
    public string Name => _deviceType.GetStringValue() ?? _deviceType.ToString();

    /// <inheritdoc cref="IPressurePadStreamer.IsDefinitionFileLoaded" />
    public bool IsDefinitionFileLoaded => true;

    /// <inheritdoc cref="IPressurePadStreamer.IsDefinitionFileSupported" />
    public bool IsDefinitionFileSupported => false;

    /// <inheritdoc cref="IPressurePadStreamer.Address" />
    public PressurePadAddress Address { get; }

    /// <inheritdoc cref="IPressurePadStreamer.Identifier" />
    public PressurePadIdentifier Identifier { get; }

    /// <inheritdoc cref="IPressurePadStreamer.IsInitialized" />
    public bool IsInitialized { get; private set; }

    /// <inheritdoc cref="IPressurePadStreamer.Initialize" />
    public void Initialize()
    {
        if (IsInitialized)
        {
            return;
        }

        IsInitialized = true;
        StateChanged?.Invoke(PPDeviceState.Idle);
    }

    /// <inheritdoc cref="IPressurePadStreamer.LoadDefinitionFile" />
    public LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile)
    {
        return LoadDefinitionFileResult.NotSupported;
    }

    /// <inheritdoc cref="IPressurePadStreamer.UnloadDefinitionFile" />
    public void UnloadDefinitionFile()
    {
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            base.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
