using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using MeXCore;
using TelnoRen.Collect.Common.Equipment;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common;
using TelnoRen.Installation.InstallationXml;
using TelnoRen.Model.Common;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.SystemEnvironment;
using TelnoRen.Utilities.Time;
using Frame = MeXCore.Frame;

namespace TelnoRen.Collect.Devices.PressurePad.BrisaVo
{
	/// <summary>
	///  Frame must be square with an even amount of rows.
	/// </summary>
	internal static class BrisaVoFrameMapping
	{
		#region Fields (2) 

		private static readonly List<int[]> Standalone10Transforms;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static BrisaVoFrameMapping()
		{
			Standalone10Transforms = new List<int[]>();
			var resource = FileHelper.GetResourceFileString(Assembly.GetExecutingAssembly(), @"PressurePad.BrisaVo.32x64-3.csv");
			
            var lines = resource.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			// Starting at 1 skips the header line. Blank lines are dropped by RemoveEmptyEntries.
			// A non-numeric field throws here and makes the whole type unusable.
			for (var i = 1; i < lines.Length; i++)
			{
				var line = lines[i];
				var parts = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				var transform = parts.Select(part => Convert.ToInt32(part)).ToArray();
				Standalone10Transforms.Add(transform);
			}
		}

		#endregion Constructors 

		#region Methods (9) 

		internal static Frame MapFrameByRevision(Frame f, PressurePadVersion ppSpecs)
		{
			// Version numbers are matched here, not revision names: 2 maps to Rev11 and 3 to
			// Rev10. Any unlisted version passes the frame through unmapped.
			switch (ppSpecs.Version)
			{
				case 2:
					return MapRev11(f);
				case 3:
					return MapRev10(f);
				case 4:
					return MapRev12(f);
				case 6:
					return MapStandalone10(f);
				default:
          return f;
      }
		}

		private static Frame MapStandalone10(Frame frame)
		{
			// Create a new empty frame with same height and width (not switched)
			var mappedFrame = new Frame(frame.Height, frame.Width);
			foreach (var transform in Standalone10Transforms)
			{
				// Each CSV row lists the target row, the target column, the source row and the
				// source column, in that order. The fields are read back to front. Cells listed in
				// no row stay at the new frame's initial value.
				var ox = transform[3];
				var nx = transform[2];
				var oy = transform[1];
				var ny = transform[0];
				var d = frame.getData(ox, nx);
				mappedFrame.setData(oy, ny, d);
			}

			return mappedFrame;
		}

		/// <summary>
		/// First half of data frame is placed first in PP (revision number = 3)
		/// So we have to switch the halves of each column of the data frame first
		/// </summary>
		/// <param name="frm"></param>
		/// <returns></returns>
		private static Frame MapRev10(Frame frm)
		{
			// Create a new empty frame with same height and width (not switched)
			var newFrame = new Frame(frm.Height, frm.Width);

			// For each row and column, get the data from original frame and copy it to corresponding new frame 
			for (var row = 0; row < frm.Height; row++)
			{
				for (var col = 0; col < frm.Width; col++)
				{
					// Each row takes the row half the height away, wrapping at the end, so the top
					// and bottom halves swap. Example with Height 64: row 0 reads row 32 and row
					// 40 reads row 8. Odd heights do not split evenly.
					newFrame.setData(row, col, frm.getData((row + (frm.Height / 2)) % frm.Height, col));
				}
			}
			return newFrame;
		}

		private static Frame MapRev11(Frame frm)
		{
			return frm.transformFrame(90, false);
		}

		/// <summary>
		/// Map Rev12.
		/// </summary>
		/// <param name="frm"></param>
		/// <returns></returns>
		private static Frame MapRev12(Frame frm)
		{
			var tempFrm1 = new Frame(frm.Height, frm.Width);
			for (var row = 0; row < frm.Height / 2; row++)
			{
				for (var col = 0; col < frm.Width; col++)
				{
					if (col >= frm.Width / 2)
					{
						// The first pass interleaves the top half. The right-hand columns of input
						// row r go to odd row 2r+1, shifted left by Width/2, and the left-hand
						// columns go to even row 2r.
						tempFrm1.setData(row * 2 + 1, col - (frm.Width / 2), frm.getData(row, col));
					}
					else
					{
						tempFrm1.setData(row * 2, col, frm.getData(row, col));
					}
				}
			}

			for (var row = frm.Height / 2; row < frm.Height; row++)
			{
				for (var col = 0; col < frm.Width; col++)
				{
					if (col >= frm.Width / 2)
					{
						// Bottom-half rows map back into rows 0..Height-1 through "- frm.Height".
						// Example with Height 64: input row 40 gives odd row 17 and even row 16,
						// and its left columns move right by Width/2.
						tempFrm1.setData((row * 2 + 1) - frm.Height, col, frm.getData(row, col));
					}
					else
					{
						tempFrm1.setData((row * 2) - frm.Height, col + (frm.Width / 2), frm.getData(row, col));
					}
				}
			}

			var lFrm1 = new Frame(32, 32);
			var lFrm2 = new Frame(32, 32);
			for (var row = 0; row < 32; row++)
			{
				for (var col = 0; col < 32; col++)
				{
					// Within each 32x32 half the rows are rotated by 16, wrapping. Example: output
					// row 0 reads row 16. This block and the next are hard-coded to 32 rows and 64
					// columns, whatever the frame size.
					lFrm1.setData(row, col, tempFrm1.getData((row + 16) % 32, col));
					lFrm2.setData(row, col, tempFrm1.getData((row + 16) % 32, col + 32));
				}
			}

			var newFrame = new Frame(frm.Height, frm.Width);
			for (var row = 0; row < 32; row++)
			{
				for (var col = 0; col < 32; col++)
				{
					newFrame.setData(row, col, lFrm1.getData(row, col));
					newFrame.setData(row, col + 32, lFrm2.getData(row, col));
				}
			}

			return newFrame;
		}

		#endregion Methods 
	}

	/// <summary>
	/// Class for using a BrisaVo device.
	/// </summary>
	public class BrisaVoDevice : PPDeviceBase
	{
		#region Fields (6) 

		private const string PartOfUSBDeviceName = "WizData CDC USB BrisaVo Matrix 64x64";
		private readonly BrisaVoReader _device;
		private readonly TimeSpan _deviceReadTimeout = TimeSpan.FromSeconds(10);
		/// <summary>
		/// Sync for everything except actually reading data from the device. Used to allow for concurrently stopping the read while it's blocking.
		/// </summary>
		private readonly object _syncState = new object();

		private readonly PressurePadSettings _ppSettings;

		private readonly PressurePadVersion _ppSpecs;

		private SessionData _session;

		private readonly UsbDeviceModel _usbDeviceModel;

		private TimeSpan? _lastSampleTime;

		#endregion Fields 

		#region Constructors (1) 

        /// <summary>
        /// BrisaVo read and command methods blocking and don't support timeout, cancelation or background. Use own thread model to maintain synchronous read and async stop.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "MeXCore.DeviceSettings.getDefaultSettings<MeXCore.BrisaVoSettings>")]
        public BrisaVoDevice(PressurePadSettings ppSettings, PressurePadVersion ppSpecs, UsbDeviceModel usbDeviceModel)
            : base(PressurePadDeviceType.BrisaVo64)
        {
            _ppSettings = ppSettings;
            _ppSpecs = ppSpecs;
            _usbDeviceModel = usbDeviceModel;

            var settings = GetSettings();
            settings.DeviceSize = new System.Drawing.Size(_ppSpecs.Columns, _ppSpecs.Rows);
            /* BrisaVo has a bug where it does not set the Frame size property, and passes a null frame size into the constructor.
            Adding a default size to the constructor does not work, it cannot be overridden. */
            settings.FrameSize = new System.Drawing.Size(_ppSpecs.Columns, _ppSpecs.Rows);

            _device = new BrisaVoReader("Mex Reader", settings);

            // This is integer division, so the period is truncated: 60 Hz gives 16 ms. A sample
            // rate of 0 throws, and a rate above 1000 gives 0.
            _device.Settings.ReadPeriod = 1000 / ppSettings.SampleRate;
            _device.Settings.Delay = 20;
        }


        #endregion Constructors 

		#region Properties (8) 

        /// <summary>
        /// Gets the frame count.
        /// </summary>
        public int FrameCount
		{
      get
      {
        if (_session == null)
          return 0;
        return _session.FramesCount;
			}
		}

		/// <summary>
		/// Determines if the BrisaVo device is plugged in by using the USB device
		/// model to get a list of attached USB devices, then trying to find one
		/// that is identified as a BrisaVo device.
		/// </summary>
		/// <value>
		/// True if a BrisaVo device is plugged in, false otherwise.
		/// </value>
		public override bool IsDeviceConnected
		{
			get
			{
				_usbDeviceModel.Refresh();
				var devices = _usbDeviceModel.GetConnectedUSBDevices();
				// Matching is a case-insensitive substring test on the USB device name, so any
				// device whose name contains the constant counts.
				return devices.Any(device => device.Name.ToLowerInvariant().Contains(PartOfUSBDeviceName.ToLowerInvariant()));
			}
		}

		private static BrisaVoSettings GetSettings()
		{
			try
			{
				// Default settings are fine, except for those we update outside.
				return DeviceSettings.getDefaultSettings<BrisaVoSettings>();
			}
			catch (Exception e)
			{
				var message = "Error getting default BrisaVo settings. Creating empty settings.\\n" + e;
				Log.Collect.Error(message);
				// On failure the reader falls back to blank settings. Only the sizes and timing
				// set by the constructor are then known.
				return new BrisaVoSettings();
			}
		}

		/// <summary>
		/// Returns the sample as displayed to the user.
		/// </summary>
		private IPressureSample FrameToPressureSample(Frame f, TimeSpan time)
		{
			f = BrisaVoFrameMapping.MapFrameByRevision(f, _ppSpecs);
			var size = _device.Settings.DeviceSize;
			var dataBuffer = FrameToDataBuffer(f, size);

			return new PressureSample(dataBuffer, _ppSpecs.CellSpacing, time);
		}

		private int[,] FrameToDataBuffer(Frame f, System.Drawing.Size deviceSize)
		{
			// The buffer is indexed [y, x] (rows first) and sized from DeviceSize, which the
			// constructor sets from the version's Columns and Rows. The mapped frame must be at
			// least that large.
			var dataBuffer = new int[deviceSize.Height, deviceSize.Width];

			for (var x = 0; x < deviceSize.Width; x++)
			{
				for (var y = 0; y < deviceSize.Height; y++)
				{
					var newX = x;
					var newY = y;

					// Handle Settings Flipped
					if (_ppSettings.FlippedX)
					{
						newX = (deviceSize.Width - 1) - newX;
					}

					if (_ppSettings.FlippedY)
					{
						newY = (deviceSize.Height - 1) - newY;
					}

					// Existing bizarre code with mapping. This fixes IT#2606 but makes pretty use frames.
					newX = (deviceSize.Width - 1) - newX;

					// BrisaVo pressure values are attenuated; the device reports half of the actual value.
					// I am unsure why. The following is ugly, but the library doesn't offer a non-hacky way to get those values.
					dataBuffer[y, x] = Convert.ToInt32(2 * f.getData(newY, newX));
				}
			}

			return dataBuffer;
		}

		/// <summary>
		/// Starts recording.
		/// </summary>
		public override void Start()
		{
			lock (_syncState)
			{
				// A second Start while already measuring is ignored, so an active session is never
				// replaced.
				if (Measuring)
				{
					return;
				}

				// Start with a fresh COM port detection.
				var deviceFound = UpdateConnectivity();

				if (!deviceFound)
				{
					Log.Collect.Info("BrisaVoDevice.Start: No MeX device found, will not start measurement.");
					Stop();
					return;
				}

				Log.Collect.Debug("BrisaVoDevice.Start: BrisaVo device starts measuring.");

				// Measuring is set before the session is created, so IsDataAvailable sees a true
				// flag as soon as the lock is released.
				Measuring = true;
				_session = _device.createSession();

				_device.recordSession();
			}

			try
			{
				FireStateChanged(PPDeviceState.Measuring);
			}
			catch (Exception e)
			{
				Log.Collect.Debug("BrisaVoDevice.StartMeasuring: BrisaVo device can't start measuring: " + e);
				// If a state-change listener throws, Measuring is reset but recording is not
				// stopped.
				Measuring = false;
			}
		}

		public override void Stop()
		{
			lock (_syncState)
			{
				try
				{
					Log.Collect.Info("BrisaVoDevice.StopMeasuring: BrisaVo device stops measuring.");

					// Stop recording measurements
					_device.stopRecording();

					_device.clearPort();

					Measuring = false;
					FireStateChanged(PPDeviceState.Stopped);
				}
				catch (Exception e)
				{
					Log.Collect.Error("BrisaVoDevice.StopMeasuring: Error stopping BrisaVoDevice.\n" + e);
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether definition file is supported.
        /// </summary>
        public override bool IsDefinitionFileSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Reads sample from the device.
        /// </summary>
        public override IList<IPressureSample> Read()
        {
            var dataAvailable = IsDataAvailable();

            if (!dataAvailable)
            {
                return null;
            }

            var samples = new List<IPressureSample>();

            // This locks on the session object, not _syncState, so Stop can run while a read is
            // blocked. _session is only assigned in Start, so Read must not run before Start.
            lock (_session)
            {
                var now = TimeUtils.SafeTickCount;

                if (_session.FramesCount == 0)
                    return null;

                for (int i = 0; i < _session.FramesCount; i++)
                {
                    var frame = _session.getFrame(i);

                    // A null frame signals that the device has stopped. The frames already
                    // converted are still returned, and the whole session is cleared below.
                    if (frame == null)
                    {
                        Log.Collect.Info("BrisaVoDevice.Read(): Device signalled it has stopped.");
                        HandleDeviceStopped();
                        break;
                    }

                    // Timestamps come from interpolation, not from the device. All frames in a
                    // batch share one "now" captured under the lock, and are spread between the
                    // previous batch's last timestamp and that moment.
                    var time = GetSampleTime(i, _session.FramesCount, _lastSampleTime, now);

                    samples.Add(FrameToPressureSample(frame, time));
                }

                // The session is cleared so that the next Read call returns only frames that
                // arrive after this point.
                _session.clear();
            }

            var lastSample = samples.LastOrDefault();

            if (lastSample != null)
            {
                // The last timestamp carries over to the next batch. It keeps the interpolated
                // times continuous across batches.
                _lastSampleTime = lastSample.TimeStamp;
            }

            return samples;
        }

        /// <summary>
        /// Unloads the device's definition file.
        /// </summary>
        public override void UnloadDefinitionFile()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private TimeSpan GetSampleTime(int i, int framesCount, TimeSpan? lastSampleTime, TimeSpan now)
        {
            if (!lastSampleTime.HasValue)
            {
                var samplePeriod = TimeSpan.FromMilliseconds(_device.Settings.ReadPeriod);
                // On the first batch there is no previous timestamp, so one is invented as one
                // read period per frame before "now". Example: 5 frames at a 10 ms period gives
                // now - 50 ms.
                lastSampleTime = now - TimeSpan.FromTicks(framesCount * samplePeriod.Ticks);
            }

            var actualNumOfFrames = framesCount + 1;
            // Point 0 is the previous batch's final timestamp and the last frame lands on "now".
            // Example: 4 frames, last = 0 ms, now = 100 ms gives 25, 50, 75 and 100 ms.
            var lerp = MathUtils.Lerp(i + 1, 0, actualNumOfFrames - 1, lastSampleTime.Value.Ticks, now.Ticks);

            return TimeSpan.FromTicks(Convert.ToInt64(lerp));
        }

        /// <summary>
        /// Returns true if data is available.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool IsDataAvailable()
        {
            lock (_syncState)
            {
                try
                {
                    if (!Measuring)
                    {
                        return false;
                    }

                    var timedOut = WaitForData();

                    if (timedOut)
                    {
                        HandleTimedOut();
                        return false;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    Log.Collect.Error("BrisaVoDevice.IsDataAvailable(): " + e);
                    return false;
                }
            }
        }

        private bool WaitForData() 
        {
            var resetEvent = _device.getNewFrameNotifier();
            // This blocks for up to 10 seconds while _syncState is held, so Start and Stop wait
            // behind it. A timeout stops the device and reports FrameTimeout.
            var timedOut = !resetEvent.WaitOne(_deviceReadTimeout);
            return timedOut;
        }

        /// <summary>
		/// Resets the device, if possible.
		/// </summary>
		public override void ResetDevice()
		{
		}

        public override void Initialize()
        {
            // We assume we will be able to communicate, let the UpdateConnectivity fail
            // the connection if it can't.
            FireStateChanged(PPDeviceState.Connected);
            UpdateConnectivity();
        }

        public override bool IsDriverInstalled
        {
            get
            {
                return true;
            }
        }

        public override bool IsLibraryInstalled
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return "BrisaVoDevice";
            }
        }

        public override void Dispose()
        {
          Log.Collect.Info("BrisaVoDevice.Dispose: Disposing BrisaVoDevice.");
        }


        public void Clear()
        {
            lock (_syncState)
            {
                if (_session == null)
                {
                    return;
                }

                _session.clear();
            }
        }

        private void HandleTimedOut()
        {
            Stop();
            var message = "Read operation timed out after " + this._deviceReadTimeout.TotalSeconds + "s.";
            FireError(PPErrorType.FrameTimeout, message, null);
        }

		private void HandleDeviceStopped()
		{
            // An empty message is used when the device raised no exception. Every state ends in
            // Stop.
            var message = _device.RaisedException != null ? _device.RaisedException.Message : string.Empty;

            switch (_device.State)
            {
                case DeviceState.None:
                    Log.Collect.Info("BrisaVoDevice.ReadHardwareData: BrisaVoDevice stopped reading data without error.");
                    Stop();
                    break;
                case DeviceState.Error:
                    FireError(PPErrorType.DeviceError, message, _device.RaisedException);
                    Stop();
                    break;
                case DeviceState.Warning:
                    FireError(PPErrorType.DeviceWarning, message, _device.RaisedException);
                    Stop();
                    break;
                default:
                    FireError(PPErrorType.Unknown, message, _device.RaisedException);
                    Stop();
                    break;
            }
        }

		private bool UpdateConnectivity()
		{
			try
			{
				var comPortList = FindOpenMexComPorts(_device.Settings);

				// An empty list means no port had a matching name, or none that did answered the
				// attach check.
				if (comPortList == null || comPortList.Count == 0)
				{
					Log.Collect.Info("BrisaVoDevice.UpdateConnectivity: Device was not found on any of the COM ports.");
					return false;
				}

				foreach (var item in comPortList)
				{
					// CheckConnection reads the port from settings, so each candidate is written
					// here before the check. FindOpenMexComPorts has also overwritten PortName
					// with the last port it probed.
					_device.Settings.PortName = item;
					var checkResult = CheckConnection(_device.Settings);

					if (checkResult)
					{
						Log.Collect.InfoFormat("BrisaVoDevice.UpdateConnectivity: Device was found on {0}.", item);
						_device.Settings.PortName = item;
						return true;
					}
				}

				// Every candidate already passed one attach check while the ports were listed, so
				// reaching this line means it failed on the second check.
				Log.Collect.Info("BrisaVoDevice.UpdateConnectivity: COM port with matching friendly name was found, but failed to open the port.");
				return false;
			}
			catch (Exception e)
			{
				Log.Collect.Error("BrisaVoDevice.UpdateConnectivity: Error checking COM port connectivity of BrisaVo device.\n" + e);
				return false;
			}
		}

		private static bool CheckConnection(BrisaVoSettings settings)
		{
			var portName = settings.PortName;
			try
			{
				if (!string.IsNullOrEmpty(portName) && SerialPortUtils.checkMexAttached(settings))
				{
					Log.Collect.Info("BrisaVoDevice.CheckConnection: Device successfully found at COM port: " + portName);
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Collect.WarnFormat("BrisaVoDevice.CheckConnection: Error checking connectivity on {0}. {1}", portName, e);
			}

			return false;
		}

		private static List<string> FindOpenMexComPorts(BrisaVoSettings settings)
		{
			var openPorts = new List<string>();
			try
			{
				var deviceList = new DeviceEnumerator();
				var matchedComPorts = deviceList.GetComPortsByFriendlyName(name => name.ToLowerInvariant().Contains(PartOfUSBDeviceName.ToLowerInvariant()));

				foreach (var device in matchedComPorts)
				{
					try
					{
						var port = device.PortName;
						// The shared settings are mutated in order to probe each port. A port that
						// throws is skipped, not reported.
						settings.PortName = port;
						if (SerialPortUtils.checkMexAttached(settings))
						{
							openPorts.Add(port);
						}
					}
					catch (Exception)
					{
						continue;
					}
				}
			}
			catch (Exception e)
			{
				Log.Collect.Error("BrisaVoDevice.FindOpenMexComPorts(): " + e);
			}

			return openPorts;
		}

		#endregion Methods 
	}
}
