/*
 * Collects log files into a zip once, then copies that zip to a path the user chose on a
 * background task. LoadLogFiles must run first: it stores the collection result and the zip that
 * SaveLogs later copies, and SaveLogs does nothing if either is missing. Outcomes are reported
 * through SaveLogsStarted and SaveLogsCompleted. Both are posted to the synchronization context
 * captured when the service was created, so a creator on the UI thread gets its handlers on that
 * thread. Load failures are also reported through SaveLogsCompleted, with a status other than Ok.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.IO;
using TelnoRen.Installation.Info;
using MotionCatalyst.Installation.Windows;

namespace LogSender;

public sealed class LogSenderService : IDisposable
{
    /// <summary>
    /// Captured at construction. It is null when the service is created on a thread with no
    /// context, and then events fire on the raising thread, which for saves is a thread-pool
    /// thread.
    /// </summary>
    private readonly SynchronizationContext? _creatorContext = SynchronizationContext.Current;
    private LogCollectionResult? _logCollectionResult;
    private TemporaryFile? _tempZipFile;
    public const string VersionText = "v1.3";

    public event AsyncLogSaveCompletedEventHandler? SaveLogsCompleted;

    public event EventHandler? SaveLogsStarted;

    public Task SaveLogsAsync(string destinationPath)
    {
        return Task.Run(() => SaveLogs(destinationPath));
    }

    public LogCollectionResult? LoadLogFiles()
    {
        try
        {
            TemporaryFile logCollectionZip = TemporaryFile.WithSpecificName("files.zip", FilePlacementEnum.LocalAppData, false, new[] { "TelnoRen", "LogSender" });

            IApplicationPaths applicationPaths = ApplicationPaths.FromRegistry(new AppRegistryService());
            LogCollectionService logCollectionService = new(str => { }, applicationPaths);
            _logCollectionResult = logCollectionService.CollectFilesIntoZip(logCollectionZip.TempFile);
            logCollectionZip.Dispose();

            // An unsuccessful result becomes an ApplicationException here, so it reaches the
            // general catch and is reported as UnknownError.
            if (!_logCollectionResult.Success)
            {
                throw new ApplicationException("Unable to collect log files");
            }

            // Keeps the produced zip for SaveLogs and Dispose.
            _tempZipFile = new TemporaryFile(_logCollectionResult.LogCollectionFile, true);
            return _logCollectionResult;
        }
        catch (DirectoryNotFoundException ex)
        {
            NotifyFailure(LogSaveStatus.LogsDirectoryNotFound, ex);
        }
        catch (FileNotFoundException ex)
        {
            NotifyFailure(LogSaveStatus.LogFilesNotFound, ex);
        }
        catch (Exception ex)
        {
            NotifyFailure(LogSaveStatus.UnknownError, ex);
        }

        // Reached only after a failure has been queued for reporting; callers treat null as
        // nothing loaded.
        return null;
    }

    private void SaveLogs(string destinationPath)
    {
        // The field is read once so the null check and the copy use the same instance.
        var localTempZipFile = _tempZipFile;

        if (_logCollectionResult is null || localTempZipFile is null || string.IsNullOrWhiteSpace(destinationPath))
        {
            // No event is raised on this path, so listeners see neither a start nor a completion.
            return;
        }

        try
        {
            NotifyStarted();
            // Overwrites any existing file at the destination.
            File.Copy(localTempZipFile.TempFile.FullName, destinationPath, true);
            NotifySuccess();
        }
        catch (Exception ex)
        {
            NotifyFailure(LogSaveStatus.ErrorSavingFile, ex);
        }
    }

    private void NotifyStarted()
    {
        RaiseOnCreatorContext(() =>
        {
            try
            {
                SaveLogsStarted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
        });
    }

    private void NotifySuccess()
    {
        RaiseOnCreatorContext(() =>
        {
            try
            {
                if (SaveLogsCompleted != null)
                {
                    LogSaveResult result = new(LogSaveStatus.Ok);
                    SaveLogsCompleted(this, new AsyncLogSaveCompletedEventArgs(result, null, false, null));
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString());
            }
        });
    }

    private void NotifyFailure(LogSaveStatus status, Exception? error = null)
    {
        RaiseOnCreatorContext(() =>
        {
            try
            {
                if (SaveLogsCompleted != null)
                {
                    var result = new LogSaveResult(status);
                    SaveLogsCompleted(this, new AsyncLogSaveCompletedEventArgs(result, error, false, null));
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString());
            }
        });
    }

    private void RaiseOnCreatorContext(Action raiseEvent)
    {
        if (_creatorContext is not null)
        {
            _creatorContext.Post(_ => raiseEvent(), null);
        }
        else
        {
            raiseEvent();
        }
    }

    public void Dispose()
    {
        _tempZipFile?.Dispose();
    }
}
