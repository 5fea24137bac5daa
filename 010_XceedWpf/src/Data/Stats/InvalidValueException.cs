using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents the exception raised by a <see cref="StatFunction"/> when it cannot process a value.
	/// </summary>
	public class InvalidValueException : DataException
	{
		/// <summary>
		/// Initializes a new instance of <see cref="InvalidValueException"/>.
		/// </summary>
		public InvalidValueException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="InvalidValueException"/>.
		/// </summary>
		/// <param name="message">The error message explaining the exception.</param>
		public InvalidValueException( string message )
			: base( message )
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="InvalidValueException"/>.
		/// </summary>
		/// <param name="message">The error message explaining the exception.</param>
		/// <param name="innerException">The inner exception.</param>
		public InvalidValueException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
	}
}
