/*
 * Exception for measuring-device failures that reports a fixed Prefix.
 */
using System;

namespace TelnoRen.Common.Exceptions
{
	public class ForcePlateException : BaseCustomException
	{
		public ForcePlateException(string message) : base(message)
		{
		}

		/// <summary>
		/// The exception is folded into the message by string concatenation, so a null e leaves the
		/// message followed by a bare newline.
		/// </summary>
		public ForcePlateException(Exception e, string message) : base(message + "\n" + e)
		{
		}

		public override string Prefix { get { return "Measuring device error - "; } }
	}
}
