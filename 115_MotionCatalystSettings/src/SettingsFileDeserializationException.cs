using System;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Defines the <see cref="SettingsFileDeserializationException" />.
	/// </summary>
	public sealed class SettingsFileDeserializationException : Exception
	{
		public SettingsFileDeserializationException(string message) : base(message)
		{
		}
	}
}
