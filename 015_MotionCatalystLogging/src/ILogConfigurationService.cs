using Serilog;
using Serilog.Core;

namespace MotionCatalyst.Logging;

/// <summary>
/// Service for configuring logging throughout the application.
/// </summary>
public interface ILogConfigurationService
{
	/// <summary>
	/// Configures the logging system.
	/// </summary>
	/// <param name="logsPath">Directory where log files should be written.</param>
	/// <param name="settingsPath">Path where settings are stored.</param>
	/// <param name="isFirstInstance">True if this is the first application instance.</param>
	void ConfigureLogging(DirectoryInfo logsPath, DirectoryInfo settingsPath, bool isFirstInstance = true);

	/// <summary>
	/// Reconfigures logging for a second instance.
	/// </summary>
	/// <param name="logsPath">Directory where log files should be written.</param>
	/// <param name="settingsPath">Path where settings are stored.</param>
	void ReconfigureForSecondInstance(DirectoryInfo logsPath, DirectoryInfo settingsPath);
}
