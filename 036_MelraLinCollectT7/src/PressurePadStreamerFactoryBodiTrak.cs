/*
 * Creates one PressurePadStreamerT7 for each pad identifier requested. The pad's settings are
 * looked up through GetOrCreatePressurePadSettings, and one clock factory is shared by every
 * streamer. Both dependencies are required when the factory is constructed. TryCreateStreamer
 * never returns null here, even though its signature allows it.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.T7;

public sealed class PressurePadStreamerFactoryBodiTrak : IPressurePadStreamerFactory
{
    private readonly HardwareSettings _hardwareSettings;
    private readonly IPrecisionClockFactory _clockFactory;

    public PressurePadStreamerFactoryBodiTrak(IPrecisionClockFactory clockFactory, HardwareSettings hardwareSettings)
    {
        _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
    }

    public IPressurePadStreamer? TryCreateStreamer(PressurePadIdentifier identifier)
    {
        Log.Collect.Debug("Creating BodiTrak instance.");

        var settings = _hardwareSettings.GetOrCreatePressurePadSettings(identifier);

        return new PressurePadStreamerT7(identifier, settings, _clockFactory);
    }
}
