/*
 * Keeps the counters that throttle Sentry reporting. A daily event count is persisted to an XML
 * file together with the date of the last reset. An in-memory map counts occurrences of each
 * exception/message pair. The constructor loads the file and resets the daily count when its
 * stored date is not today. Writes only mark the state dirty, and a 30-second timer or Dispose
 * flushes them to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Logging;
using Log = MotionCatalyst.Logging.Log;

namespace MotionCatalyst.Logging;

public class SentryErrorReporterLimit : IDisposable
{
    private readonly XmlSerializer _serializer = new XmlSerializer(typeof(Limits));

    private readonly object _fileLock = new();
    private readonly FileInfo _pathToFile;
    /// <summary>
    /// Occurrence count per ExceptionLogEntry; entries are matched by that type's equality and live
    /// only in memory until ResetExceptionCache.
    /// </summary>
    private readonly Dictionary<ExceptionLogEntry, int> _exceptionLogEntries = new();
    private readonly Timer _flushTimer;
    /// <summary>
    /// Written by callers' threads and read by the timer thread, hence volatile.
    /// </summary>
    private volatile bool _hasUnsavedChanges;
    private bool _disposed = false;
    private Limits _limits;

    public int MAX_EVENTS_PER_DAY { get; set; } = 100;
    public int MAX_EVENTS_PER_EXCEPTION { get; set; } = 2;

    /// <summary>
    /// Helper construct for limiting the number of reported exceptions
    /// </summary>
    /// <param name="settingsDirectory">file with limits will be placed here with filename 'LoggerLimit.xml'</param>
    public SentryErrorReporterLimit(DirectoryInfo settingsDirectory) : this(new FileInfo(Path.Combine(settingsDirectory.FullName, "LoggerLimit.xml"))) { }

    /// <summary>
    /// Helper construct for limiting the number of reported exceptions
    /// </summary>
    /// <param name="loggerLimitXml">FileInfo object with the xml file that contains the limits</param>
    public SentryErrorReporterLimit(FileInfo loggerLimitXml)
    {
        _pathToFile = loggerLimitXml ?? throw new ArgumentNullException("loggerLimitXml");
        ReadFromFile();
        // The comparison uses local dates, so the first instance created on a new calendar day
        // starts the daily count from zero.
        if (LastUpdated.Date != DateTime.Now.Date)
        {
            ResetDailyLimit();
        }

        // Flush pending changes every 30 seconds instead of immediately on every update
        _flushTimer = new Timer(
            FlushTimerCallback,
            null,
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(30)
        );
    }

    /// <summary>
    /// Counts distinct cached entries, not events.
    /// </summary>
    public bool IsExceptionLimitReached() => _exceptionLogEntries.Count >= MAX_EVENTS_PER_DAY;

    public bool IsDailyLimitReached() => DailyLimit >= MAX_EVENTS_PER_DAY;

    public long NumExceptionsCached => _exceptionLogEntries.Count;

    public long DailyLimit
    {
        get => _limits.Limit;
        protected set
        {
            _limits.Limit = value;
            MarkDirty();
        }
    }

    public DateTime LastUpdated
    {
        get => _limits.LastUpdate;
        private set
        {
            _limits.LastUpdate = value;
            MarkDirty();
        }
    }

    private void MarkDirty()
    {
        _hasUnsavedChanges = true;
    }

    private void SaveToFile()
    {
        if (_disposed)
        {
            return;
        }

        lock (_fileLock)
        {
            if (!_hasUnsavedChanges)
            {
                return;
            }

            try
            {
                // FileMode.Create truncates any existing file, so the file holds exactly one
                // serialized Limits object.
                using var fileStream = new FileStream(_pathToFile.FullName, System.IO.FileMode.Create);
                using var writer     = new StreamWriter(fileStream, Encoding.UTF8);
                using var xmlWriter = new XmlTextWriter(writer)
                {
                    Formatting = Formatting.Indented
                };

                _serializer.Serialize(xmlWriter, _limits);
                // Cleared only after a successful write. If the save fails, the flag stays set and
                // the next timer tick tries again.
                _hasUnsavedChanges = false;
            }
            catch (Exception ex)
            {
                Log.General.Warn(ex, $"Failed to save Sentry limits to {_pathToFile.Name}");
            }
        }
    }

    private void FlushTimerCallback(object? state)
    {
        SaveToFile();
    }

    private void ReadFromFile()
    {
        if (!File.Exists(_pathToFile.FullName) || new FileInfo(_pathToFile.FullName).Length == 0)
        {
            return;
        }

        try
        {
            using (var reader = File.OpenRead(_pathToFile.FullName))
            {
                // A null result is turned into an exception so it follows the same delete-the-file
                // path as a corrupt file.
                _limits = (Limits)(_serializer.Deserialize(reader) ?? throw new ArgumentException("Failed to deserialize file stream"));
            }
        }
        catch (Exception e)
        {
            Log.General.Warn(e, $"Exception on reading {_pathToFile.Name}. File might be corrupted. Deleting file.");
            // The bad file is removed and _limits is left as it was.
            File.Delete(_pathToFile.FullName);
        }
    }

    /// <summary>
    /// Call this every 24 hours (at least). This will reset the event log map, that is used to limit the number
    /// of events per exception.
    /// </summary>
    public void ResetExceptionCache()
    {
        _exceptionLogEntries.Clear();
    }

    public void ResetDailyLimit()
    {
        DailyLimit = 0;
        SetLastUpdateDate(DateTime.Now);
    }

    public void SetLastUpdateDate(DateTime date)
    {
        LastUpdated = date;
    }

    public void IncrementExceptionLimit()
    {
        // Writes the field directly rather than through DailyLimit, so it must mark the state
        // dirty itself.
        _limits.Limit++;
        MarkDirty();
    }

    public ThrottlingStateEnum AddException(Exception exception, string message)
    {
        var entry = new ExceptionLogEntry(exception, message);

        if (!_exceptionLogEntries.TryGetValue(entry, out var value))
        {
            _exceptionLogEntries.Add(entry, 1);
            return ThrottlingStateEnum.NotThrottling;
        }

        _exceptionLogEntries[entry] = ++value;
            
        if (value == MAX_EVENTS_PER_EXCEPTION) return ThrottlingStateEnum.StartingToThrottle;
        if (value > MAX_EVENTS_PER_EXCEPTION) return ThrottlingStateEnum.Throttling;
        return ThrottlingStateEnum.NotThrottling;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The timer is stopped before the final save so a tick cannot run alongside it. _disposed
        // is set only afterwards, because SaveToFile returns early once it is true.
        _flushTimer?.Dispose();
        SaveToFile();
        _disposed = true;
    }
}
