/*
 * Holds one process-wide flag, DisableLoadedFromFilePathWarning, as a static settable property.
 */
namespace MotionCatalyst.Settings
{
	public static class SettingsFileSettings
	{
		public static bool DisableLoadedFromFilePathWarning { get; set; }
	}
}
