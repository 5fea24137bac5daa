/*
 * Finds GaldaRio launch monitors by polling a set of candidate network endpoints built from the
 * hardware settings, and merges them with fake test devices taken from TestReceiver's data file
 * paths. The polling locator reads PossibleEndPoints and maps each endpoint to an address and then
 * to an identifier through the two conversion overrides at the end. TryGetAddress and
 * TryCreateReceiver treat an identifier that equals a fake file path as a test device; any other
 * identifier is resolved through the locator.
 */
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.GaldaRio;

public sealed class ConnectivityService : LaunchMonitorConnectivityServiceNetworkBase
{
	private readonly PollingNetworkDeviceLocator _pollingNetworkDeviceLocator;

	internal const int GaldaRioKernelPort = 1240;
	private const int GaldaRioPort = 1248;
	private bool _isDisposed;
	private readonly SourceList<IPEndPoint> _possibleEndPoints;

	public ConnectivityService
	(
		HardwareSettings hardwareSettings,
		DebugSettings debugSettings,
		IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices,
		ISchedulers schedulers
	)
	{
		ArgumentNullException.ThrowIfNull(hardwareSettings);
		ArgumentNullException.ThrowIfNull(debugSettings);
		ArgumentNullException.ThrowIfNull(shouldSearchForLaunchMonitorDevices);

		var customIpObs = hardwareSettings.GetReactiveProperty(v => 
			(v.LaunchMonitor.UseCustomGaldaRioAddress, v.LaunchMonitor.CustomGaldaRioIP)
		);

		// Rebuilt on every settings change, so the candidates follow the custom-address toggle and
		// IP without restarting.
		_possibleEndPoints = new SourceList<IPEndPoint>(
			DynamicData.ObservableChangeSet.Create<IPEndPoint>(v =>
			{
				return customIpObs.Subscribe(customIpSettings =>
				{
					IPAddress ipAddress = IPAddress.Loopback;
					// Falls back to loopback when the custom address is disabled or its text fails
					// to parse.
					if(customIpSettings.UseCustomGaldaRioAddress && IPAddress.TryParse(customIpSettings.CustomGaldaRioIP, out var parsedIp))
					{
						ipAddress = parsedIp;
					}

					v.EditDiff(new[] { 
						new IPEndPoint(ipAddress, GaldaRioPort),
						new IPEndPoint(ipAddress, GaldaRioKernelPort)
					});
				});
			})
		);

		// Must run after _possibleEndPoints is assigned, because PossibleEndPoints returns that
		// field.
		_pollingNetworkDeviceLocator = new PollingNetworkDeviceLocator(
			PossibleEndPoints,
			AddressToIdentifier,
			EndPointToAddress,
			shouldSearchForLaunchMonitorDevices,
			schedulers
		);

		// Fake devices show up only while UseFakeLaunchMonitorDevices is true.
		var fakeDeviceObs = TestReceiver.GetFakeDataFilePaths()
			.Select(v => new LaunchMonitorAddress(v, LaunchMonitorTypeEnum.GaldaRio))
			.Select(AddressToIdentifier)
			.AsObservableChangeSet()
			.FilterOnObservable(_ => debugSettings.GetReactiveProperty(v => v.UseFakeLaunchMonitorDevices));

		// Or combines both sources, so Devices holds both the located devices and the fake
		// devices.
		Devices = _pollingNetworkDeviceLocator
			.Devices
			.Connect()
			.Or(fakeDeviceObs)
			.AsObservableList();
	}

	public override IObservableList<LaunchMonitorIdentifier> Devices { get;}
	protected override IObservableList<IPEndPoint> PossibleEndPoints => _possibleEndPoints; 

	public override void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		// The finally block still runs base disposal and sets the flag if a child Dispose throws.
		try
		{
			_possibleEndPoints.Dispose();
			_pollingNetworkDeviceLocator.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	public override ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
	{
		var address = TryGetAddress(identifier);
		if(address == null)
		{
			return null;
		}

		var metadata = new LaunchMonitorMetadata(identifier);

		if (TestReceiver.GetFakeDataFilePaths().Contains(address.Value.Address))
		{
			return new TestReceiver(identifier, address.Value, metadata);
		}

		return new Receiver(identifier, address.Value, this, metadata);
	}

	public override LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
	{
		if (TestReceiver.GetFakeDataFilePaths().Contains(identifier.Identifier))
		{
			return new LaunchMonitorAddress(identifier.Identifier, LaunchMonitorTypeEnum.GaldaRio);
		}

		return _pollingNetworkDeviceLocator.TryGetAddress(identifier);
	}

	protected override LaunchMonitorIdentifier AddressToIdentifier(LaunchMonitorAddress address)
	{
		// A null address throws instead of producing an identifier without a value.
		return new LaunchMonitorIdentifier(address.Address ?? throw new InvalidOperationException(), LaunchMonitorTypeEnum.GaldaRio);
	}

	protected override LaunchMonitorAddress EndPointToAddress(IPEndPoint endPoint)
	{
		return new LaunchMonitorAddress(endPoint.ToString(), LaunchMonitorTypeEnum.GaldaRio);
	}
}
