using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents an exception raised when trying to use a <see cref="StatFunction"/> that is not supported.
	/// </summary>
	public class NotSupportedStatFunctionException : DataException
	{
		/// <summary>
		/// Initializes a new instance of <see cref="NotSupportedStatFunctionException"/>.
		/// </summary>
		public NotSupportedStatFunctionException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="NotSupportedStatFunctionException"/>.
		/// </summary>
		/// <param name="message">The error message explaining the exception.</param>
		public NotSupportedStatFunctionException( string message )
			: base( message )
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="NotSupportedStatFunctionException"/>.
		/// </summary>
		/// <param name="message">The error message explaining the exception.</param>
		/// <param name="innerException">The inner exception.</param>
		public NotSupportedStatFunctionException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
	}
}
