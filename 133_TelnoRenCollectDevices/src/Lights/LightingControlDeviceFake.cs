namespace TelnoRen.Collect.Devices.Lights
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	using EltaZa.LightingControl;

	using TelnoRen.Services.Logging;


	/// <summary>
	/// A fake device useful for performing locally controlled tests
	/// </summary>
	public class LightingControlDeviceFake : ILightingControl
	{
		/// <summary>
		/// Starts disconnected with no port, so UpdateIsConnectedAsync refuses to run until Connect
		/// supplies a non-empty port name.
		/// </summary>
		public LightingControlDeviceFake()
		{
			IsConnected = false;
			ComPort = "";
		}

		#region ILightingControl Compatible Members
		/// <summary>
		/// Every lighting command reports success without doing anything, so tests driving the
		/// lights never see a failure path.
		/// </summary>
		public bool LightsOn(LightingTransition transition)
		{
			return true;
		}

		public bool LightsOff(LightingTransition transition)
		{
			return true;
		}

		public bool LightsDimToPercentage(uint dimPercentage)
		{
			return true;
		}

		public bool ToggleTrigger1(bool enabled)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a null invocation.
			var temp = TriggerEnabledChanged;
			if (temp != null)
				temp(this, new TriggerEnabledChangedEventArgs(1, enabled));

			return true;
		}
		public bool ToggleTrigger2(bool enabled)
		{
			// Same local-copy pattern as trigger 1; the event args carry index 2 so subscribers
			// can tell the two triggers apart.
			var temp = TriggerEnabledChanged;
			if (temp != null)
				temp(this, new TriggerEnabledChangedEventArgs(2, enabled));

			return true;
		}

		public bool IsConnected { get; private set; }
		public void UpdateIsConnectedAsync()
		{
			if (string.IsNullOrEmpty(ComPort))
			{
				Log.Collect.Error("LightingControlDeviceFake.UpdateIsConnectedAsync(): Call connect() with a valid COM port name first!");
				return;
			}

			// Fake that the Fake Device is talking to the fake LED lights
			// and get back a response (on another thread to 
			// simulate asynchronous behaviors with real hardware)
			Task.Factory.StartNew(() =>
			{
					Thread.Sleep(TimeSpan.FromMilliseconds(50)); // Fake a little time getting connected
					IsConnected = true; // Just assume we're always connected
					var handler = IsConnectedChanged;
					if (handler != null)
						handler(this, new IsConnectedChangedEventArgs(IsConnected));
			});
		}

		public string ComPort { get; private set; }
		public void PIM_Sleep()
		{ /* Just a No-op for the fake device */ }

		/// <summary>
		/// An empty or null name is ignored silently and leaves the previous ComPort and connection
		/// state unchanged.
		/// </summary>
		public void Connect(string comPortName)
		{
			if (string.IsNullOrEmpty(comPortName))
				return;

			ComPort = comPortName;

			// Fake a connection...
			UpdateIsConnectedAsync();
		}

		/// <summary>
		/// Occurs when the IsConnected property changes value
		/// </summary>
		public event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;

		/// <summary>
		/// Occurs when the type specific device asynchrounously encounters an error
		/// during processing.  These errors are generally due to exceptions
		/// or invalid responses from the hardware
		/// </summary>
		public event EventHandler<LightingControlErrorEventArgs> Error;

		/// <summary>
		/// Occurs when the enabled state of a trigger has changed asynchronously
		/// </summary>
		/// <remarks>
		/// Since ILightingControl supports two independent triggers TriggerEnabledChangedEventArgs.TriggerIndex
		/// is used to specify which of the 2 triggers has changed.
		/// </remarks>
		public event EventHandler<TriggerEnabledChangedEventArgs> TriggerEnabledChanged;
		#endregion
	}
}
