/*
 * Represents one launch monitor and keeps its receiver connected while its enabled setting is on.
 * The enabled flag lives in the hardware settings, and changes made there flow back through the
 * IsEnabled setter. That setter connects or disconnects through the search service, which counts
 * live connections. A receiver disconnect drops the connection handle and clears IsConnected, and
 * Dispose detaches both event handlers before releasing the connection and the receiver.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System;
using System.Threading;
using DeviceType = MelraLin.Collect.Core.DeviceType;

namespace MelraLin.Collect.LaunchMonitor;

public sealed class LaunchMonitorDevice
	: ReactiveObject, ILaunchMonitorDevice
{
	private readonly LaunchMonitorDeviceSettings _deviceSettings;
	private readonly Lock _syncRoot = new();
	private readonly IShouldSearchForLaunchMonitorDevicesService _shouldSearchForLaunchMonitorDevicesService;
	private Exception? _error;
	private bool _isDisposed;
	private IDisposable? _receiverConnection;

	private bool _isConnected;

	public LaunchMonitorDevice(LaunchMonitorIdentifier id,
		ILaunchMonitorDeviceConnectivityModel deviceConnectivityModel,
		HardwareSettings hardwareSettings,
		IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevicesService)
	{
		ArgumentNullException.ThrowIfNull(hardwareSettings);
		_shouldSearchForLaunchMonitorDevicesService = shouldSearchForLaunchMonitorDevicesService ?? throw new ArgumentNullException(nameof(shouldSearchForLaunchMonitorDevicesService));

		Identifier = id;
		// Construction fails with InvalidOperationException when the connectivity model cannot
		// create a receiver for this identifier.
		Receiver = deviceConnectivityModel.TryCreateReceiver(id) ?? throw new InvalidOperationException();
		Receiver.Disconnected += HandleDisconnected;

		_deviceSettings = hardwareSettings.GetOrCreateLaunchMonitorSettings(id, out _);
		// Assigning through the setter connects at once when the stored setting is enabled; the
		// equality check stops it writing the same value back.
		IsEnabled = _deviceSettings.IsEnabled;
		_deviceSettings.EnabledChanged += HandleEnabledChanged;
	}

	public LaunchMonitorAddress Address => Receiver.Address;

	public DeviceType DeviceType => DeviceType.LaunchMonitor;

	public string DeviceTypeName => DeviceType.GetStringValue();

	public Exception? Error
	{
		get => _error;
		private set => this.RaiseAndSetIfChanged(ref _error, value);
	}

	public LaunchMonitorIdentifier Identifier { get; }

	public bool IsConnected
	{
		get => _isConnected;
		private set  => this.RaiseAndSetIfChanged(ref _isConnected, value);
	}

	public bool IsEnabled
	{
		get => _deviceSettings.IsEnabled;
		set
		{
			lock(_syncRoot)
			{
				// The connection is reconciled before the equality check, so setting an unchanged
				// value still connects or disconnects as needed.
				UpdateConnection(value);
				if (_deviceSettings.IsEnabled == value)
					return;
				_deviceSettings.IsEnabled = value;
			}

			this.RaisePropertyChanged();
		}
	}

	private void UpdateConnection(bool value)
	{
		if (value)
		{
			try
			{
				// An existing handle is kept, so enabling twice takes only one connection slot in
				// the search service.
				_receiverConnection ??= _shouldSearchForLaunchMonitorDevicesService.TryConnect(Receiver);
				IsConnected = true;
			}
			catch (Exception e)
			{
				// On failure IsConnected keeps its old value, the handle stays null and the
				// exception is exposed through Error.
				Log.Collect.Warn(e, "Failed to connect");
				Error = e;
			}
		}
		else
		{
			try
			{
				_receiverConnection?.Dispose();
			}
			catch (Exception e)
			{
				Log.Collect.Warn(e, "Failed to disconnect");
				Error = e;
			}
			finally
			{
				// Cleared even when disposal throws, so a later enable requests a new connection.
				_receiverConnection = null;
				IsConnected = false;
			}
		}
	}

	public ILaunchMonitorReceiver Receiver { get; }

	public void Dispose()
	{
		if (_isDisposed)
			return;
		lock (_syncRoot)
		{
			try
			{
				// Handlers are removed first so events raised during teardown no longer reach this
				// object.
				Receiver.Disconnected -= HandleDisconnected;
				_receiverConnection?.Dispose();
				_receiverConnection = null;
				_deviceSettings.EnabledChanged -= HandleEnabledChanged;
				Receiver.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}

	public bool Equals(LaunchMonitorIdentifier other)
	{
		return Identifier.Equals(other);
	}

	public bool Equals(IDataDeviceModel? other)
	{
		return other is ILaunchMonitorDevice d && Equals(Identifier, d.Identifier);
	}

	private void HandleDisconnected(DisconnectReasonEnum disconnectReason)
	{
		_receiverConnection?.Dispose();
		_receiverConnection = null;
		IsConnected = false;
	}

	private void HandleEnabledChanged(bool v)
	{
		IsEnabled = v;
	}
}
