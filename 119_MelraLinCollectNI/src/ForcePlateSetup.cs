/*
 * Describes one force plate as eight sensors split across two DAQmx devices: four vertical sensors
 * on one device's ai0–ai3 and four horizontal sensors on the other's. The constructor validates
 * the devices and excitation settings, then Init builds every SensorSetup, the read-only Sensors
 * list and a lookup keyed by channel name. Swap reruns Init with the two devices exchanged, so
 * each channel name is rebuilt and remapped.
 */
using System;
using System.Collections.Generic;
using MotionCatalyst.Logging;
using NationalInstruments.DAQmx;

namespace MelraLin.Collect.NI;

/// <summary>
/// Holds information on what channel name, sensor model, and orientation each
/// sensor on a force plate has
/// </summary>
internal sealed class ForcePlateSetup
{
	public Device VerticalDevice { get; private set; }

	public Device HorizontalDevice { get; private set; }

	public bool UseExternalExcitation { get; }

	public double ExcitationVoltage { get; }

	public SensorSetup FrontLeftZ { get; private set; }

	public SensorSetup FrontRightZ { get; private set; }

	public SensorSetup BackLeftZ { get; private set; }

	public SensorSetup BackRightZ { get; private set; }

	public SensorSetup FrontX { get; private set; }

	public SensorSetup BackX { get; private set; }

	public SensorSetup MiddleY { get; private set; }

	public SensorSetup Reserved { get; private set; }
 

	/// <summary>
	/// True only for channel names built by the latest Init, meaning the two device IDs followed by
	/// "/ai0" to "/ai3".
	/// </summary>
	public bool HasSetup(string channelName) => _channelNameToSensorSetup.ContainsKey(channelName);
	/// <summary>
	/// Throws KeyNotFoundException for a name not built by Init, so check HasSetup first when the
	/// name may come from elsewhere.
	/// </summary>
	public SensorSetup Get(string channelName) => _channelNameToSensorSetup[channelName];
	public IEnumerable<SensorSetup> Sensors { get; private set; }
	private readonly Dictionary<string, SensorSetup> _channelNameToSensorSetup = new();

	public ForcePlateSetup(Device verticalDevice, Device horizontalDevice, bool useExternalExcitation, double excitationVoltage)
	{
		if (verticalDevice == null)
		{
			throw new ArgumentNullException(nameof(verticalDevice));
		}

		if (horizontalDevice == null)
		{
			throw new ArgumentNullException(nameof(horizontalDevice));
		}

		// The voltage is only checked when external excitation is on; otherwise any value,
		// including zero or a negative one, is stored unchanged.
		if (useExternalExcitation && excitationVoltage <= 0)
		{
			throw new ArgumentException("If enabled, excitation voltage must be greater than zero.", nameof(excitationVoltage));
		}

		UseExternalExcitation = useExternalExcitation;
		ExcitationVoltage = excitationVoltage;
		Init(verticalDevice, horizontalDevice);
	}

	private void Init(Device verticalDevice, Device horizontalDevice)
	{
		VerticalDevice = verticalDevice;
		HorizontalDevice = horizontalDevice;
		var v = verticalDevice.DeviceID;
		var h = horizontalDevice.DeviceID;
		// Channel names are the device ID plus an input suffix, e.g. a vertical device with ID
		// "Dev1" gives "Dev1/ai0" here.
		FrontLeftZ = new(4, v + "/ai0", SensorSetup.SensorOrientation.Vertical, SensorSetup.SensorModels.SP4C3);
		FrontRightZ = new(5, v + "/ai1", SensorSetup.SensorOrientation.Vertical, SensorSetup.SensorModels.SP4C3); 
		BackLeftZ = new(2, v + "/ai2", SensorSetup.SensorOrientation.Vertical, SensorSetup.SensorModels.SP4C3);
		BackRightZ = new(3, v + "/ai3", SensorSetup.SensorOrientation.Vertical, SensorSetup.SensorModels.SP4C3);
		FrontX = new(6, h + "/ai0", SensorSetup.SensorOrientation.Horizontal, SensorSetup.SensorModels.S9);
		BackX = new(7, h + "/ai1", SensorSetup.SensorOrientation.Horizontal, SensorSetup.SensorModels.S9);
		MiddleY = new(8, h + "/ai2", SensorSetup.SensorOrientation.Horizontal, SensorSetup.SensorModels.S2);
		Reserved = new(0, h + "/ai3", SensorSetup.SensorOrientation.Horizontal, SensorSetup.SensorModels.S2);

		Sensors = new List<SensorSetup>() { FrontLeftZ, FrontRightZ, BackLeftZ, BackRightZ, FrontX, BackX, MiddleY, Reserved }.AsReadOnly();

		// Cleared so the map holds only the sensors built by this call, since Swap runs Init again
		// on the same instance.
		_channelNameToSensorSetup.Clear();

		foreach (var sensor in Sensors)
		{
			// Assignment by indexer overwrites on a repeated name, so if both devices share one
			// ID, the four horizontal entries replace the vertical ones.
			_channelNameToSensorSetup[sensor.ChannelName] = sensor;
		}
	}

	/// <summary>
	/// Swap the orientation of the devices, e.g. in the case of vertical and horizontal being flipped in hardware
	/// </summary>
	public void Swap()
	{
		Log.Collect.Info("Swapping force plate sensor setup.");
		// Every SensorSetup is rebuilt as a new object, so references taken before the swap keep
		// the old mapping; the excitation settings are not changed.
		Init(HorizontalDevice, VerticalDevice);
	}
}
