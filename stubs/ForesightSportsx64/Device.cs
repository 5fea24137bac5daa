// Stand-in for the Foresight Sports SDK (FSS): a launch monitor found by the device API. The
// stand-in's device API finds none, so instances only exist where code builds them itself; such a
// device is not connected and cannot connect.
using System;
using System.Threading.Tasks;

namespace FSS
{
	public class DeviceInfo
	{
		public enum DeviceTypes
		{
			Unknown,
			GCQuad,
			SLMini,
			BushNellLM
		}

		public enum ConnectionTypes
		{
			USB,
			WiFi,
			Ethernet
		}
	}

	public class Device
	{
		public DeviceInfo.DeviceTypes DeviceType { get; set; }

		public DeviceInfo.ConnectionTypes ConnectionType { get; set; }

		public string Serial { get; set; } = string.Empty;

		public string Model { get; set; } = string.Empty;

#pragma warning disable CS0067 // raised by the vendor's SDK only
		public event EventHandler OnConnect;

		public event EventHandler OnDisconnect;

		public event EventHandler<StatusDataArgs> OnStatusData;

		public event EventHandler<BallLaunchArgs> OnBallLaunch;

		public event EventHandler<SpinDataArgs> OnSpinData;

		public event EventHandler<ClubDataArgs> OnClubData;
#pragma warning restore CS0067

		public bool IsConnected()
		{
			return false;
		}

		/// <summary>Without the vendor's native library no device can be reached.</summary>
		public bool Connect()
		{
			return false;
		}

		public void Disconnect(string reason)
		{
		}

		/// <summary>Reads the altimeter; with no device there is no reading.</summary>
		public Task<AltimeterData> GetAltimeterAsync()
		{
			return Task.FromResult<AltimeterData>(null);
		}
	}
}
