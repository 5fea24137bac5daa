using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Util;

namespace MotionCatalyst.Logging;

/// <summary>
/// Sets global log4net properties, writes the embedded default config to the settings folder, then
/// loads that file or the embedded fallback.
/// </summary>
public sealed class LogConfigurationService : ILogConfigurationService
{
  public void ConfigureLogging(DirectoryInfo logsPath, DirectoryInfo settingsPath, bool isFirstInstance = true)
  {
    // Set before any configure call so the config file can reference this property when it opens
    // appenders.
    GlobalContext.Properties["TelnoRenLogPath"] = logsPath.FullName;
    
    // Use different log file suffix for secondary instances to avoid locking issues
    if (isFirstInstance)
    {
      GlobalContext.Properties["LogSuffix"] = "";
    }
    else
    {
      // Secondary copies get a process-specific suffix, e.g. "_4312", so they write their own
      // files instead of contending for the first copy's file.
      GlobalContext.Properties["LogSuffix"] = $"_{Environment.ProcessId}";
    }

    var settingsLog4NetFile = new FileInfo(Path.Combine(settingsPath.FullName, "log4net.xml"));
    if (!settingsLog4NetFile.Directory.Exists)
    {
      settingsLog4NetFile.Directory.Create();
    }

    // The file is rewritten on every start, so edits to it do not survive a restart.
    WriteDefaultConfigurationFile(settingsLog4NetFile);

    // FileInfo caches its state; without Refresh, Exists would still report the state from before
    // the write.
    settingsLog4NetFile.Refresh(); // Refresh it because it might have been just created

    if (settingsLog4NetFile.Exists)
    {
      ConfigureFromFile(settingsLog4NetFile);
    }
    else
    {
      LoadDefaultSettingsFromStream();
    }

    // Runs after log4net is configured, whichever path was taken.
    MelraLin.Logging.LogManager.Adapter =
      new log4net.SharedLoggerFactoryAdapter(MelraLin.Logging.LogLevel.All, false, true, false, null);
  }

  /// <summary>
  /// Failures are only written to the console; the caller then checks whether the file exists.
  /// </summary>
  private static void WriteDefaultConfigurationFile(FileInfo settingsLog4NetFile)
  {
    Console.WriteLine("LogConfigurationService: Trying to write default (embedded) file to standard path " + settingsLog4NetFile.FullName);
    try
    {
      // Create truncates an existing file, so a failure after this point can leave it empty or
      // partial.
      using var settingsLog4NetFileStream = settingsLog4NetFile.Create();
      var defaultConfigResourceName = "log4net.log4net.debug.xml";
      using var resourceStream =
        GetResourceStream(typeof(LogConfigurationService).Assembly, defaultConfigResourceName);
      resourceStream.CopyTo(settingsLog4NetFileStream);
    }
    catch (Exception e)
    {
      Console.WriteLine("LogConfigurationService: Failed to write default (embedded) file to standard path " + settingsLog4NetFile.FullName);
      Console.WriteLine(e);
    }
  }

  private static void ConfigureFromFile(FileInfo settingsLog4NetFile)
  {
#pragma warning disable CS0618 // Type or member is obsolete
    try
    {
      // Watches the file, so later edits are applied while the program runs.
      XmlConfigurator.ConfigureAndWatch(global::log4net.LogManager.GetRepository(System.Reflection.Assembly.GetEntryAssembly()),
        settingsLog4NetFile);
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      // A file that fails to load falls back to the embedded multiprocess configuration.
      LoadDefaultSettingsFromStream();
    }
#pragma warning restore CS0618 // Type or member is obsolete
  }

  private static void LoadDefaultSettingsFromStream()
  {
    Console.WriteLine(
      "LogConfigurationService: No log4net settings file found, falling back to default (embedded)");
    using var resourceStream = GetResourceStream(typeof(LogConfigurationService).Assembly,
      "log4net.log4net.multiprocess.xml");
    try
    {
      // Errors here are rethrown because no further fallback exists.
      XmlConfigurator.Configure(global::log4net.LogManager.GetRepository(System.Reflection.Assembly.GetEntryAssembly()), resourceStream);
    }
    catch (Exception e)
    {
      Console.WriteLine(e);
      throw;
    }
  }

  private static Stream GetResourceStream(Assembly assembly, string fullResourceName)
  {
    // E.g. an assembly named "App" gives "App.log4net.log4net.debug.xml".
    var fullName = assembly.GetName().Name + '.' + fullResourceName;
    // First try to find the resource by the full name
    Stream? stream = assembly.GetManifestResourceStream(fullName);

    if (stream == null)
    {
      // Then to find the resource by the last part of the name
      foreach (string name in assembly.GetManifestResourceNames())
      {
        // Ordinal suffix match; the first matching name in enumeration order wins.
        if (name.EndsWith(fullResourceName, StringComparison.Ordinal))
        {
          stream = assembly.GetManifestResourceStream(name);
          break;
        }
      }
    }

    // Make sure we found a resource stream, throw FileNotFoundException
    if (stream == null)
    {
      // The message names only the prefixed name, even though a suffix search was also tried.
      throw new FileNotFoundException("Could not establish resource stream," +
                                      $" make sure the path [{fullName}] exists.");
    }

    return stream;
  }

  /// <summary>
  /// Reconfigures the logging system for a second Play Analysis instance.
  /// Creates a new log file with a unique name to avoid locking conflicts.
  /// </summary>
  public void ReconfigureForSecondInstance(DirectoryInfo logsPath, DirectoryInfo settingsPath)
  {
    try
    {
      // Store the change in global context
      GlobalContext.Properties["LogSuffix"] = "_secondary";
      
      // Unlike ConfigureLogging, the default file is not rewritten here; an existing file is just
      // reloaded.
      var settingsLog4NetFile = new FileInfo(Path.Combine(settingsPath.FullName, "log4net.xml"));
      if (settingsLog4NetFile.Exists)
      {
        // Force re-read of the config file to pick up new properties
        ConfigureFromFile(settingsLog4NetFile);
      }
      else
      {
        LoadDefaultSettingsFromStream();
      }
    }
    catch (Exception e)
    {
      // Errors are swallowed so that reconfiguring never stops the caller.
      Console.WriteLine($"Failed to reconfigure logging for second instance: {e.Message}");
    }
  }
}
