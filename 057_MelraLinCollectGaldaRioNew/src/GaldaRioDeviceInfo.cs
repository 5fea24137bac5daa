/*
 * Holds one device's name, host IP and port as plain value fields.
 */
using System;

namespace MelraLin.Collect.GaldaRioNew
{

	public struct GaldaRioDeviceInfo
	{
		public string Name;
		public string HostIp;
		public UInt32 Port;
	}


}
