using MotionCatalyst.Logging;

namespace MotionCatalyst.Tests.Settings
{
    /// <summary>
    /// A settings folder of its own for one test, removed afterwards; the settings code logs, so
    /// the log is set up first.
    /// </summary>
    internal sealed class SettingsTestDirectory : IDisposable
    {
        public SettingsTestDirectory()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
            Directory = System.IO.Directory.CreateTempSubdirectory("mc-settings-");
        }

        public DirectoryInfo Directory { get; }

        public string PathOf(string fileName) => Path.Combine(Directory.FullName, fileName);

        public void Dispose() => Directory.Delete(true);
    }
}
