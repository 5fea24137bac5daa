/*
 * Adds a guard that tries to initialize an initializer that is not yet initialized. It throws,
 * with the initializer's Error text as the message, when that attempt fails.
 */
namespace MelraLin.Collect.Core
{
	public static class HardwareSystemInitializerExtensions
	{
		public static void AssertInitialized(this IHardwareSystemInitializer hardwareSystemInitializer)
		{
			if (!hardwareSystemInitializer.Initialized)
			{
				if (!hardwareSystemInitializer.Initialize())
				{
					throw new HardwareSystemInitializerException(hardwareSystemInitializer.Error);
				}
			}
		}
	}
}
