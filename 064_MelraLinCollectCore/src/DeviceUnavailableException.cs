/*
 * Sealed, serializable exception with a message-only constructor and a
 * message-plus-inner-exception constructor.
 */
using System;

namespace MelraLin.Collect.Core
{
	[Serializable]
	public sealed class DeviceUnavailableException : Exception
	{
		public DeviceUnavailableException(string message) : base(message)
		{
		}

		public DeviceUnavailableException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
