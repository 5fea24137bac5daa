namespace MotionCatalyst.Exceptions
{
	using System;

	/// <summary>
	/// Any exceptions related to app startup.
	/// </summary>
	internal sealed class AppStartupBlockedException : Exception
	{
		/// <inheritdoc />
		public AppStartupBlockedException()
		{
		}

		/// <inheritdoc />
		public AppStartupBlockedException(string message) : base(message)
		{
		}

		/// <inheritdoc />
		public AppStartupBlockedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
