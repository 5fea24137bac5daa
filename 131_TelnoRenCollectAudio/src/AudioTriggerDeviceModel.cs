/*
 * Wraps a microphone capture object as a device model that reports audio level and trigger events
 * to listeners. A device is attached through the AudioDevice property or SetDevice, which builds a
 * new capture object for it, subscribes to its three events and applies the trigger percent from
 * settings. The private handlers re-raise those events on this model. Start, Stop, IsTriggered and
 * DeviceIsReady all delegate to the current capture object, and they do nothing or report false
 * while none exists.
 */
using System;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Audio;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Collect.Audio
{
	public class AudioTriggerDeviceModel : DeviceModelBase, IAudioDeviceModel
	{
		private readonly AudioTriggerDeviceSettings _audioTriggerDeviceSettings;
		private AudioDevice _device;
		private MicCaptureDirectSound _micCaptureDevice;

		public AudioTriggerDeviceModel(AudioTriggerDeviceSettings audioTriggerDeviceSettings)
		{
			_audioTriggerDeviceSettings = audioTriggerDeviceSettings;

			IsEnabled = true;
		}

		protected override bool RequiresConnectivityPolling
		{
			get { return true; }
		}

		/// <summary>
		/// Events start with empty handlers so they can be raised without a null check.
		/// </summary>
		public event Action<double> AudioValueChanged = value => { };

		public event Action<double, TimeSpan> AudioTriggered = (value, obj) => { };

		public event Action AudioUnTriggered = () => { };

		public bool IsTriggered
		{
			get { return _micCaptureDevice != null && _micCaptureDevice.IsTriggered; }
		}

		/// <summary>
		/// Goes straight to SetDevice, so unlike the AudioDevice setter it leaves the stored device
		/// and connectivity state unchanged.
		/// </summary>
		void IAudioDeviceModel.SetDevice(AudioDevice audioDevice)
		{
			SetDevice(audioDevice);
		}

		public override DeviceType DeviceType
		{
			get { return DeviceType.Audio; }
		}

		public override void Dispose()
		{
			if (_micCaptureDevice != null)
			{
				_micCaptureDevice.Dispose();
			}
		}

		public AudioDevice AudioDevice
		{
			get { return _device; }
			set
			{
				// Assigning the same device again returns before any capture teardown or rebuild.
				if (_device == value) return;
				_device = value;
				if (_device != null)
				{
					UpdateConnectivity();
				}
				SetDevice(value);
			}
		}

		public bool DeviceIsReady
		{
			get { return _micCaptureDevice != null && _micCaptureDevice.DeviceIsReady; }
		}

		public double AudioTriggerPercent
		{
			// Reads the capture object directly, so a device must be set first.
			get { return _micCaptureDevice.AudioTriggerPercent; }
			set
			{
				// The range check runs before the device check, so an out-of-range value throws
				// even with no device, while an in-range value with no device is dropped.
				if (value < 0 || value > 1) throw new ArgumentOutOfRangeException("Audio trigger percent value must be between 0 and 1");
				if (_micCaptureDevice != null)
				{
					_micCaptureDevice.AudioTriggerPercent = value;
				}
			}
		}

		public void Start()
		{
			// Starts capture only once the capture object reports it is ready.
			if (_micCaptureDevice != null && _micCaptureDevice.DeviceIsReady)
			{
				_micCaptureDevice.Start();
			}
		}

		public void Stop()
		{
			if (_micCaptureDevice != null)
			{
				_micCaptureDevice.Stop();
			}
		}

		protected override bool TryEnable(bool doEnable)
		{
			return true;
		}

		protected override bool CheckConnectivity()
		{
			// Reports connected only while a device is assigned and the base class already
			// considers it connected.
			return AudioDevice != null && IsConnected;
		}


		public void SetDevice(AudioDevice audioDevice)
		{
			// A device with the same ID as the one already captured keeps the existing capture
			// object and its trigger setting.
			if (audioDevice != null && _micCaptureDevice != null && audioDevice.ID == _micCaptureDevice.AudioDevice.ID)
			{
				return;
			}

			if (_micCaptureDevice != null)
			{
				// Handlers are detached before disposal so the old capture object cannot raise
				// events through this model; passing null stops here and leaves no capture device.
				_micCaptureDevice.AudioTriggered -= _micCaptureDevice_AudioTriggered;
				_micCaptureDevice.AudioUnTriggered -= _micCaptureDevice_AudioUnTriggered;
				_micCaptureDevice.AudioValueChanged -= _micCaptureDevice_AudioValueChanged;
				DisposeUtils.Dispose(ref _micCaptureDevice);
			}

			if (audioDevice != null)
			{
				_micCaptureDevice = new MicCaptureDirectSound(audioDevice);
				_micCaptureDevice.AudioTriggered += _micCaptureDevice_AudioTriggered;
				_micCaptureDevice.AudioUnTriggered += _micCaptureDevice_AudioUnTriggered;
				_micCaptureDevice.AudioValueChanged += _micCaptureDevice_AudioValueChanged;

				// Get / set triggering value from config
				double triggerLevel = _audioTriggerDeviceSettings.TriggerPercent;
				// A configured percent outside 0 to 1 is replaced by the default, e.g. 1.5 falls
				// back to DefaultTriggerValue, which still passes through the setter's range
				// check.
				if (triggerLevel < 0 || triggerLevel > 1)
				{
					triggerLevel = _audioTriggerDeviceSettings.DefaultTriggerValue;
				}
				AudioTriggerPercent = triggerLevel;

				Log.Info("AudioTriggerDeviceModel: Audio device set to: " + audioDevice.Name);
			}
		}

		void _micCaptureDevice_AudioValueChanged(double value)
		{
			AudioValueChanged(value);
		}

		void _micCaptureDevice_AudioUnTriggered()
		{
			AudioUnTriggered();
		}

		void _micCaptureDevice_AudioTriggered(double loudestValue, TimeSpan obj)
		{
			// Both values are fractions of full scale shown to two decimals, e.g. 0.62 against a
			// trigger level of 0.50.
			Log.Info(string.Format("AudioTriggerDeviceModel: Audio triggered on: {0:0.00} Trigger level: {1:0.00}",
				loudestValue, AudioTriggerPercent));
			AudioTriggered(loudestValue, obj);
		}
	}
}
