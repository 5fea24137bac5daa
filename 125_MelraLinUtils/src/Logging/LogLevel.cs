namespace MelraLin.Logging
{
    /// <summary>
    /// Levels of the logging facade, from the most detailed to none. All lets every message through
    /// and Off none.
    /// </summary>
    public enum LogLevel
    {
        All = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6,
        Off = 7,
    }
}
