// Stand-in for the Foresight Sports SDK (FSS): the device API, its licence switch and the flight
// equation start. The vendor's native library is not present, so starting the SDK reports failure
// and a device search finds no device.
using System.Collections.Generic;

namespace FSS
{
	public static class LicenseAPI
	{
		/// <summary>Whether the licence is managed by the SDK; only stored.</summary>
		public static bool ManagedLicensing { get; set; }
	}

	public sealed class DeviceAPI
	{
		/// <summary>Whether the SDK writes its own log; only stored.</summary>
		public static bool LoggingEnabled { get; set; }

		/// <summary>
		/// Starts the SDK with the given key. Without the vendor's native library the SDK cannot
		/// start, so this returns false.
		/// </summary>
		public static bool Initialize(string sdkKey, int options, bool simulate)
		{
			return false;
		}

		public DeviceAPI(object owner)
		{
		}

		/// <summary>Waits up to the given time for devices; there are none here.</summary>
		public List<Device> GetDevicesBlock(int timeoutMs = 0)
		{
			return new List<Device>();
		}

		public void Shutdown()
		{
		}
	}

	public static class FlightEquationAPI
	{
		/// <summary>Starts the flight model with the given key; nothing to start here.</summary>
		public static void Initialize(string sdkKey)
		{
		}
	}
}
