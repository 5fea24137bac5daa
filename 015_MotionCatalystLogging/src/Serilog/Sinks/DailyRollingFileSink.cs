using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using System.Text;

namespace MotionCatalyst.Logging.Serilog.Sinks;

/// <summary>
/// Serilog sink that writes to a daily-rolled log file, and also rolls to a backup file each time
/// the active file reaches the configured size limit (creating multiple backups per day without loss).
/// Retention is enforced by count if maxBackups > 0.
/// Also rolls to new file at day transition (keeps per-day structure).
/// </summary>
internal sealed class DailyRollingFileSink : ILogEventSink, IDisposable
{
    private readonly string _activeFilePath;
    private readonly string _prefix;
    private readonly string _extension;
    private readonly ITextFormatter _formatter;
    private readonly long _fileSizeLimitBytes;
    private readonly int _maxBackups;

    private readonly Lock _lock = new Lock();

    private readonly string _directory;
    private StreamWriter _writer;
    private string _fileDate;
    private bool _disposed;
    private Func<string> _dateProvider;

    /// <summary>
    /// The prefix and extension are passed to LogFileRoller and identify which files in the
    /// directory belong to this sink for rolling and retention.
    /// </summary>
    public DailyRollingFileSink(
        string activeFilePath,
        string prefix,
        string extension,
        ITextFormatter formatter,
        long fileSizeLimitBytes,
        int maxBackups)
    {
        this._activeFilePath = activeFilePath;
        this._prefix = prefix;
        this._extension = extension;
        this._formatter = formatter;
        this._fileSizeLimitBytes = fileSizeLimitBytes;
        this._maxBackups = maxBackups;

        this._directory = Path.GetDirectoryName(activeFilePath);
        this._dateProvider = () => DateTime.Now.ToString("yyyyMMdd");
        this._fileDate = this._dateProvider();
        // The directory must exist before the file is opened, otherwise opening it in the next
        // step would fail.
        Directory.CreateDirectory(this._directory);

        this._writer = this.OpenAppendFile();
    }

    /// <summary>
    /// Sets a date provider for testing purposes.
    /// </summary>
    internal void SetDateProvider(Func<string> dateProvider)
    {
        lock (this._lock)
        {
            this._dateProvider = dateProvider;
        }
    }

    public void Emit(LogEvent logEvent)
    {
        lock (this._lock)
        {
            if (this._disposed)
                return;

            try
            {
                // Reopen the file if an earlier roll left no open writer
                if (this._writer == null)
                    this._writer = this.OpenAppendFile();

                // Check for day transition
                string currentDate = this._dateProvider();
                // Dates are compared as yyyyMMdd strings, so the first event after midnight moves
                // the previous day's file to a backup named with the old date.
                if (currentDate != this._fileDate)
                {
                    string oldDate = this._fileDate;
                    // The date is updated before the I/O calls, so a failed roll is not retried
                    // for the same day.
                    this._fileDate = currentDate;

                    // Roll to new file at day transition
                    this._writer.Flush();
                    this._writer.Dispose();
                    this._writer = null;

                    LogFileRoller.RollToDateBackup(
                        this._activeFilePath,
                        this._prefix,
                        this._extension,
                        oldDate);
                    LogFileRoller.EnforceRetention(
                        this._directory,
                        this._prefix,
                        this._extension,
                        this._maxBackups);

                    this._writer = this.OpenAppendFile();
                }

                // Write log event
                this._formatter.Format(logEvent, this._writer);
                // The writer is flushed after every event so that BaseStream.Length reflects the
                // bytes already written when the size is checked.
                this._writer.Flush();

                // Check for size threshold
                long length = this._writer.BaseStream.Length;
                // The check runs after the write, so a single large event can push the file past
                // the limit before it rolls.
                if (length >= this._fileSizeLimitBytes)
                {
                    this._writer.Flush();
                    this._writer.Dispose();
                    this._writer = null;

                    LogFileRoller.RollToDateBackup(
                        this._activeFilePath,
                        this._prefix,
                        this._extension,
                        this._fileDate);
                    LogFileRoller.EnforceRetention(
                        this._directory,
                        this._prefix,
                        this._extension,
                        this._maxBackups);

                    this._writer = this.OpenAppendFile();
                }
            }
            catch (Exception)
            {
                // Never allow file I/O to crash app
            }
        }
    }

    public void Dispose()
    {
        lock (this._lock)
        {
            if (this._disposed)
                return;
            this._disposed = true;

            this._writer?.Flush();
            this._writer?.Dispose();
            this._writer = null;
        }
    }

    private StreamWriter OpenAppendFile()
    {
        // FileShare.ReadWrite lets other processes read the file while it is open. Append keeps
        // the content left by an earlier run.
        FileMode mode = File.Exists(this._activeFilePath) ? FileMode.Append : FileMode.Create;
        var fs = new FileStream(
            this._activeFilePath,
            mode,
            FileAccess.Write,
            FileShare.ReadWrite);
        // UTF-8 is written without a byte order mark, so appending to an existing file never
        // inserts a BOM in the middle of it.
        return new StreamWriter(fs, new UTF8Encoding(false));
    }
}
