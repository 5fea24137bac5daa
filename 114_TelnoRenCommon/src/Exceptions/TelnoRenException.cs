/*
 * General exception with an empty Prefix; the wrapping constructor appends e's ToString text after
 * a newline.
 */
using System;

namespace TelnoRen.Common.Exceptions
{
	public class TelnoRenException : BaseCustomException
	{
		public TelnoRenException(string message) : base(message)
		{
		}

		public TelnoRenException(Exception e, string message) : base(message + "\n" + e)
		{
		}

		public override string Prefix { get { return ""; } }
	}
}
