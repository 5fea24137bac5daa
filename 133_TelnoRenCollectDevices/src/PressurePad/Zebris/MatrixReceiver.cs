/*
 * Reads pressure frames from a Zebris SDK device through its matrix input and turns them into
 * timestamped pressure samples. Connect selects the matrix input component, takes its sender,
 * requests a sampling frequency and binds to it. Start allocates the shared frame buffer,
 * activates the device, logs the rate it actually got and starts acquisition. GetSamples is then
 * polled; each call converts every quant of one transfer into a PressureSample. Connect must
 * succeed before Start or Stop, and Start must run before GetSamples so the buffer exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Easy2AcquireCom;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using TelnoRen.Services.Logging;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Common;

namespace TelnoRen.Collect.Devices.PressurePad.Zebris
{
	/// <summary>
	/// This class receives pressure samples in a matrix form from the ZebrisSDK
	/// </summary>
	/// <remarks>
	/// To to this it needs a "matrix input" that is obtained from a connected physical device.
	/// </remarks>
	internal partial class MatrixReceiver
	{
		private readonly PressurePadVersion _ppSpecs;
		private readonly IPrecisionClock _systemClock;
		private object _bufferObject;

		public MatrixReceiver(PressurePadVersion ppSpecs, IPrecisionClock systemClock)
		{
			_ppSpecs = ppSpecs;
			_systemClock = systemClock;
		}

		internal MatrixInput Input { get; set; }

        internal Device Device { get; set; }

        internal Sender Sender { get; set; }

		public bool Connect(Device device, double desiredFrequency)
		{
			try
			{
				Unbind();
				Device = device;

				//  The zebris SDK requires the "matrix input" and to find one we set the filter for component tags.
				// We set the filter so that no input except fro the matrix input is returned. 
				Device.SetComponentFilterTags("type.input.matrix");
				// Index 0 is the first component that passes the tag filter; if the cast fails,
				// the catch below reports failure.
				Input = (MatrixInput) device.GetComponent(0);
				Input.Enable();
				Sender = Input.GetSender();
				Sender.SetDesiredFrequency(desiredFrequency);

				Bind(Sender);

				Log.Collect.Info("MatrixReceiver.Connect(): Connected to Zebris device.");
				return true;
			}
			catch (Exception ex)
			{
				Log.Collect.Warn("MatrixReceiver.Connect(): Could not connect to device: " + ex);
				// After any failure Device is cleared, so Start and Stop throw
				// InvalidOperationException until a later Connect succeeds.
				Disconnect();
				Device = null;
				Sender = null;
				Input = null;
				return false;
			}
		}

		public void Disconnect()
		{
			Unbind();
		}

		public void Start()
		{
			if (Device == null)
				throw new InvalidOperationException("Call Connect() successfully first.");

			Log.Collect.Debug("MatrixReceiver.Start()");

			// The buffer is allocated once here and reused by every GetQuants call in GetSamples.
			Input.CreateCompatibleBuffer(ref _bufferObject);

			
			Device.Activate();
			// Runs between Activate and Start; it only logs, so a different rate does not stop
			// acquisition.
			VerifyConfiguration();
			Device.Start();
		}

		public void Stop()
		{
			if (Device == null)
				throw new InvalidOperationException("Call Connect() successfully first.");

			Log.Collect.Debug("MatrixReceiver.Stop()");

			Device.Stop();
			Device.Deactivate();
		}

		private byte[,] Buffer
		{
			get { return (byte[,]) _bufferObject; }
		}


		public List<IPressureSample> GetSamples()
		{
			try
			{
				var results = new List<IPressureSample>();

				// Only the lowest bit of the Transfer result is tested; when it is clear, no data
				// is read and an empty list is returned.
				if ((Device.Transfer() & 1) == 0)
					return results;

				int quantCount = Sender.GetQuantCount();

				if (quantCount <= 0)
					return results;

				// One timestamp is taken per transfer and the earlier quants are dated backwards
				// from it. For example, with 3 quants at 100 Hz (10 ms apart), index 0 gets
				// receiveTime minus 20 ms, index 1 minus 10 ms, and index 2 receiveTime itself.
				var receiveTime = _systemClock.GetTimeSpan(); // Timestamp this transfer before doing the real work
				var frequency = Sender.GetFrequency();
				var sampleTimeDelta = TimeSpan.FromSeconds(1/frequency);

				for (int index = 0; index < quantCount; index++)
				{
					Input.GetQuants(index, ref _bufferObject);
					int reverseIndex = quantCount - 1 - index;
					TimeSpan sampleTime = receiveTime - TimeSpan.FromTicks(reverseIndex*sampleTimeDelta.Ticks);
					// The shared buffer is overwritten by the next GetQuants call, so each sample
					// gets its own copied array.
					var ints = ToIntArray(Buffer);
					var sample = new PressureSample(ints, _ppSpecs.CellSpacing, sampleTime);
					results.Add(sample);

				}
				return results;
			}
			catch (Exception ex)
			{
				Log.Collect.Error("MatrixReceiver.GetSamples(): Unexpected error: " + ex);
				// Callers can tell an error (null) apart from a transfer with no data (empty
				// list).
				return null;
			}
		}

		/// <summary>
		/// Copies each byte cell into an int array of the same dimensions.
		/// </summary>
		private static int[,] ToIntArray(byte[,] buffer)
		{
			int rows = buffer.GetLength(0);
			int cols = buffer.GetLength(1);
			var results = new int[rows,cols];

			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < cols; col++)
				{
					results[row, col] = buffer[row, col];
				}
			}
			return results;
		}

		private void VerifyConfiguration()
		{
			int requestedSampleRate = Convert.ToInt16(Sender.GetDesiredFrequency());
			int currentSampleRate = Convert.ToInt16(Sender.GetFrequency());
			if (requestedSampleRate != currentSampleRate)
			{
				Log.Collect.WarnFormat("ZebrisDevice.Initialize(): Requested {0} Hz sampling rate, got {1} Hz.", requestedSampleRate, currentSampleRate);
			}
			else
			{
				Log.Collect.InfoFormat("ZebrisDevice.Initialize(): Sampling rate is {0} Hz.", currentSampleRate);
			}
		}

		private void Sender_OnTransfer()
		{
		}

		/// <summary>
		/// These lifecycle handlers only write log entries.
		/// </summary>
		private void Sender_OnStop()
		{
			Log.Collect.Info("MatrixReceiver.Sender_OnStop(): ");
		}

		private void Sender_OnStart()
		{
			Log.Collect.Info("MatrixReceiver.Sender_OnStart(): ");
		}

		private void Sender_OnDisconnect()
		{
			Log.Collect.Info("MatrixReceiver.Sender_OnDisconnect(): ");
		}

		private void Sender_OnDeactivate()
		{
			Log.Collect.Info("MatrixReceiver.Sender_OnDeactivate(): ");
		}

		private void Sender_OnActivate()
		{
			Log.Collect.Info("MatrixReceiver.Sender_OnActivate(): ");
		}
	}
}
