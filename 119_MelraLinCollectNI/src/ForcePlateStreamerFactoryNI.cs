/*
 * Builds an NI force plate streamer for one plate identifier. It first asks the connectivity
 * service for an address and returns null if none is found. It then splits the identifier into
 * exactly two device names, initializes the SDK, and loads the plate's hardware settings. The
 * streamer gets both names in order, along with the address, the NI9237 settings, the delay value
 * and the clock factory.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Time;
using MotionCatalyst.Settings.Hardware;
using System;

namespace MelraLin.Collect.NI;

public sealed class ForcePlateStreamerFactoryNI : IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer>
{
	private readonly IPrecisionClockFactory _clockFactory;
	private readonly IForcePlateConnectivityService _connectivityService;
	private readonly HardwareSettings _hardwareSettings;

	public ForcePlateStreamerFactoryNI(HardwareSettings hardwareSettings, IPrecisionClockFactory clockFactory, IForcePlateConnectivityService connectivityService)
	{
		_hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
		_clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
		_connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
	}

	public IForcePlateStreamer TryCreateStreamer(ForcePlateIdentifier identifier)
	{
		var address = _connectivityService.TryGetAddress(identifier);

		if (address == null)
		{
			return null;
		}

		// We split it by comma, as the identifier contains two entries - for the two NI DAQ-mx enabled devices
		string[] entries = identifier.Identifier.Split(',') ?? Array.Empty<string>();

		// An identifier with no comma gives one entry and throws here. A missing address gives
		// null, but a malformed identifier is an exception.
		if (entries.Length < 2)
		{
			throw new ArgumentException($"ForceplateStreamerFactoryNI.TryCreateStreamer(): Too few NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {entries.Length}");
		}
		else if (entries.Length > 2)
		{
			throw new ArgumentException($"ForcePlateStreamerFactoryNI.TryCreateStreamer(): Too many NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {entries.Length}");
		}

		// Reached only after the address and device-count checks pass, so a rejected identifier
		// never initializes the SDK.
		NISDK.InitializeSDK();

		var forcePlateSettings = _hardwareSettings.GetForcePlateSettings(identifier);

		// The address is known to be non-null here because the null case returned earlier.
		return new ForcePlateStreamerNI(entries[0], entries[1], address.Value, forcePlateSettings.NI9237, forcePlateSettings.ConstantDelayToSubtract, _clockFactory);
	}
}
