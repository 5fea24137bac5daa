/*
 * Exception with an optional message; the parameterless constructor uses the base default.
 */
using System;

namespace TelnoRen.Model.Analysis
{
	public class DeviceLayoutMissingDeviceException: Exception
	{
		public DeviceLayoutMissingDeviceException(string message) : base(message)
		{
		}

		public DeviceLayoutMissingDeviceException()
		{
		}
	}
}
