/*
 * Keeps a live set of Foresight devices found by polling the SDK and builds one Receiver per
 * device, exposed both as a list of identifiers and as a factory lookup. Update fetches the device
 * list and diffs it into _devices. The receiver cache and the disconnect helpers are derived from
 * _devices, so removing a device disposes its Receiver and helper. Update needs CreateDeviceApi to
 * have run; otherwise it calls retrySdkStart first. Edits and lookups of _devices are serialized
 * by locking it.
 */
#pragma warning disable CA1050, CA1062

using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData;
using FSS;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Foresight;

/// <summary>Устройства, которые появились в Foresight SDK.</summary>
public sealed class ConnectivityService : IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>, IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>, IPollable
{
	private DeviceAPI? _deviceApi;

	private volatile bool _isDeviceApiCreated;

	private const string Make = "Foresight";

	private bool _isDisposed;

	/// <summary>
	/// Keyed by identifier plus the Device object's hash, so a new Device object with the same
	/// connection type and serial gets its own entry and Receiver.
	/// </summary>
	private readonly SourceCache<Device, (LaunchMonitorIdentifier Id, int Hash)> _devices =
		new(static a => DeviceToIdentifier(a));

	private readonly IObservableCache<Receiver, (LaunchMonitorIdentifier Id, int Hash)> _receivers;

	private readonly IDisposable _removeDeviceWhenDisconnected;

	private readonly Func<bool> _retrySdkStart;

	public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.ForesightGCQuadOrSLMini];

	public ConnectivityService(Initializer initializer, Func<bool> retrySdkStart)
	{
		_retrySdkStart = retrySdkStart ?? throw new ArgumentNullException(nameof(retrySdkStart));

		Devices = _devices.Connect().Transform(d => DeviceToIdentifier(d)).Transform(v => v.Id).RemoveKey().AsObservableList();

		// DisposeMany disposes a Receiver when its device leaves _devices or when the cache itself
		// is disposed.
		_receivers = _devices
			.Connect()
			.Transform((device, id) =>
				   {
					   DeviceInfo.DeviceTypes type = device.DeviceType;

					   // Bushnell devices report the Bushnell make; every other device type
					   // reports Foresight, each with the device type name.
					   LaunchMonitorMetadata meta = type switch
							                                {
								                                DeviceInfo.DeviceTypes.BushNellLM => new LaunchMonitorMetadata(nameof(MelraLin.Collect.Core.LaunchMonitor.Makes.Bushnell), type.ToString()),
								                                _ => new LaunchMonitorMetadata(Make, type.ToString()),
							                                };

					   return new Receiver(device,
					                       id.Id,
					                       default(LaunchMonitorAddress)!,
					                       meta);
				   })
			.DisposeMany()
			.AsObservableCache();

		// ReSharper disable once AccessToDisposedClosureInferred
		_removeDeviceWhenDisconnected = _receivers
		                               .Connect()
		                               .Transform(v =>
		                                          {
			                                          // Each helper removes its device on an Unknown
			                                          // disconnect; disposing the subscription disposes
			                                          // the helpers and unhooks their handlers.
			                                          DisconnectHelper h = new(this, v);
			                                          return h;
		                                          })
		                               .DisposeMany()
		                               .AsObservableCache()
		                               .Connect()
		                               .Subscribe();
	}

	private void NotifyDisconnected(Device device)
	{
		// Uses the same lock as Update and TryCreateReceiver, so a disconnect cannot interleave
		// with a poll diff or a lookup.
		lock (_devices)
		{
			_devices.Remove(device);
		}
	}

	public void CreateDeviceApi()
	{
		// When a device list override is set, no DeviceAPI is made, and Update reads the override
		// instead.
		if (GetDevicesOverride == null)
		{
			_deviceApi = new DeviceAPI(null);
		}

		_isDeviceApiCreated = true;
	}

	public IObservableList<LaunchMonitorIdentifier> Devices { get; }

	public static (LaunchMonitorIdentifier Id, int Hash) DeviceToIdentifier(Device d)
	{
		return (new LaunchMonitorIdentifier($"{d.ConnectionType} {d.Serial}", LaunchMonitorTypeEnum.ForesightGCQuadOrSLMini), d.GetHashCode());
	}

	internal Action? ShutdownDeviceApiOverride { get; set; }

	internal Func<List<Device>>? GetDevicesOverride { get; set; }

	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			// Unhooks disconnect handlers and disposes receivers before the SDK is shut down and
			// before _devices is disposed.
			_removeDeviceWhenDisconnected.Dispose();
			_receivers.Dispose();

			try
			{
				(ShutdownDeviceApiOverride ?? ShutdownDeviceApi).Invoke();
			}
			catch (Exception ex)
			{
				Log.Collect.Warn(ex, "Failed to shut down device API");
			}

			_devices.Dispose();
		}
		finally
		{
			// Set even if a step throws, so a second Dispose does not repeat the teardown.
			_isDisposed = true;
		}
	}

	private void ShutdownDeviceApi()
	{
		_deviceApi?.Shutdown();
	}

	public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
	{
		Receiver? GetReceiverFromId(LaunchMonitorIdentifier launchMonitorIdentifier)
		{
			// Matches on the identifier part only; if two entries share an identifier, the first
			// one enumerated wins.
			foreach (var receiverPair in _receivers.KeyValues)
			{
				if (receiverPair.Key.Id.Equals(launchMonitorIdentifier))
				{
					return receiverPair.Value;
				}
			}

			return null;
		}

		lock (_devices)
		{
			return GetReceiverFromId(identifier);
		}
	}

	public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
	{
		return null;
	}

	public void Update()
	{
		if (_isDisposed)
		{
			return;
		}

		// CreateDeviceApi never ran (the foreground start did not finish yet)
		// or it failed: retry the whole initialization rather than the device API alone
		if (!_isDeviceApiCreated && !_retrySdkStart())
		{
			Log.Collect.Debug("Foresight device poll skipped, the SDK is not started");
			return;
		}

		// Blocks inside the SDK until it returns the current device list.
		List<Device> dev = GetDevicesOverride != null ? GetDevicesOverride() : _deviceApi!.GetDevicesBlock(5000);
		Log.Collect.Debug($"Foresight device poll found {dev.Count} device(s)");

		lock (_devices)
		{
			// Devices with a matching identifier and hash count as equal and are left untouched.
			// New ones are added, and absent ones are removed, which disposes their Receiver and
			// helper.
			_devices.EditDiff(dev, static (a, b) => DeviceToIdentifier(a).Equals(DeviceToIdentifier(b)));
		}
	}

	private sealed class DisconnectHelper : IDisposable
	{
		private readonly ConnectivityService _ce;
		private readonly Receiver _receiver;

		public DisconnectHelper(ConnectivityService ce, Receiver receiver)
		{
			_ce = ce;
			_receiver = receiver;

			receiver.Disconnected += OnDisconnect;
		}

		private void OnDisconnect(DisconnectReasonEnum disconnectReasonEnum)
		{
			// Other disconnect reasons leave the device and its Receiver in place.
			if (disconnectReasonEnum == DisconnectReasonEnum.Unknown)
			{
				_ce.NotifyDisconnected(_receiver.Device);
			}
		}

		public void Dispose()
		{
			_receiver.Disconnected -= OnDisconnect;
		}
	}
}
