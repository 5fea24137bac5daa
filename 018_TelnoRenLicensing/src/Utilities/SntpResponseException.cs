/*
 * Exception type carrying only a message and no extra data.
 */
using System;

namespace TelnoRen.Licensing.Utilities;

internal sealed class SntpResponseException : Exception
{
	public SntpResponseException(string message) : base(message)
	{
	}
}
