/*
 * Builds an NI force plate streamer for a plate identifier. It resolves the plate's address
 * through the connectivity service and splits the identifier into exactly two device IDs. It then
 * initializes the SDK, reads that plate's hardware settings and passes all of these, together with
 * the clock factory, to ForcePlateStreamerNI.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Time;
using TelnoRen.Model.ProgramSettings.Hardware;
using System;

namespace MelraLin.Collect.NI
{

    public class ForcePlateStreamerFactoryNI : IForcePlateStreamerFactory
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
            // A null address makes the method return null instead of throwing, but a wrong device
            // count below still throws.
            var address = _connectivityService.TryGetAddress(identifier);

            if (address == null)
            {
                return null;
            }

            // "Dev1,Dev2" yields two IDs, which are passed on in that order; "Dev1" yields one and
            // "Dev1,Dev2,Dev3" yields three, and both throw. Spaces around the commas are kept as
            // part of the IDs.
            var deviceIds = identifier.Identifier.Split(',') ?? new string[0];

            if (deviceIds.Length < 2)
            {
                throw new ArgumentException($"ForceplateStreamerFactoryNI.TryCreateStreamer(): Too few NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {deviceIds.Length}");
            }
            else if (deviceIds.Length > 2)
            {
                throw new ArgumentException($"ForcePlateStreamerFactoryNI.TryCreateStreamer(): Too many NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {deviceIds.Length}");
            }

            // The SDK is initialized only after the identifier has passed validation, so a
            // rejected identifier never reaches it.
            NISDK.InitializeSDK();

            ForcePlateDeviceSettings niDeviceSettings = _hardwareSettings.GetForcePlateSettings(identifier);
            // The NI9237 section holds the post-processing settings. The constant delay from the
            // same device settings is passed on separately.
            var niPostProcessingSettings = niDeviceSettings.NI9237;

            return new ForcePlateStreamerNI(deviceIds[0], deviceIds[1], address.Value, niPostProcessingSettings, niDeviceSettings.ConstantDelayToSubtract, _clockFactory);
        }
    }
}
