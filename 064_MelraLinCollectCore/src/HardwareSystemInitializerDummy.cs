/*
 * Initializer that always reports itself initialized, so Initialize does no work and returns true.
 * The file also holds the exception type that AssertInitialized throws on failure.
 */
using System;
using ReactiveUI;

namespace MelraLin.Collect.Core
{
	public sealed class HardwareSystemInitializerDummy : ReactiveObject, IHardwareSystemInitializer
	{
		public string Error { get; set; }

		public bool Initialized => true;

		public string Warning { get; set; }

		public bool Initialize() => Initialized;
	}

	public sealed class HardwareSystemInitializerException : Exception
	{
		public HardwareSystemInitializerException(string message)
			: base(message)
		{
		}
	}
}
