/*
 * Exports a take as a zip archive holding an XML description plus every referenced media and data
 * file that still exists on disk. Export resolves the target path, asks about overwriting, maps
 * the take to a DTO, then deletes the old file, creates the new one and writes the archive while a
 * lock on that path is held. Failures that are IOExceptions all end in one path: log and dialog,
 * the onFailed callback, and a null result. Other exceptions, including those from mapping,
 * propagate to the caller. An AsyncLocal hook lets callers run code just before the destination
 * file is created.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using v16 = MelraLin.Take.Export.Dto.v16;

namespace TelnoRen.Model.Persistence.Export;

public static class TakeExporter
{
    public const int CurrentTakeExportVersion = 16;
    private const int ErrorSharingViolation = unchecked((int)0x80070020);
    private const int ErrorLockViolation = unchecked((int)0x80070021);
    /// <summary>
    /// Hook per async flow, run just before the destination file is opened. It is set by
    /// OnBeforeCreateDestination and reset to null when the returned handle is disposed.
    /// </summary>
    private static readonly AsyncLocal<Action<string>?> BeforeCreateDestination = new();

    /// <summary>
    /// Disposing the returned handle sets the hook to null instead of restoring an earlier value,
    /// so nested registrations in one flow do not stack.
    /// </summary>
    internal static IDisposable OnBeforeCreateDestination(Action<string> action)
    {
        BeforeCreateDestination.Value = action;
        return new ClearBeforeCreateDestination();
    }

    /// <summary>
    /// Exports the take to a file in the specified folder with the specified name.
    /// </summary>
    /// <param name="take">The take to export.</param>
    /// <param name="saveFolderPath">The target directory path to export to.</param>
    /// <param name="filename">The name of the file, or null for the take's default file name.</param>
    /// <param name="options">Options for the export.</param>
    /// <param name="messageDialogService">A service for showing dialogs,
    /// if null dialogs will not be shown.</param>
    /// <param name="onFailed">Called once after every export failure that is handled here.</param>
    /// <returns>The exported file if the file is created, returns null on error or
    /// if the user chooses not to overwrite an already existing file.</returns>
    public static FileInfo? Export(Take take,
                                   DirectoryInfo saveFolderPath,
                                   string? filename = null,
                                   TakeExporterOptions? options = null,
                                   IMessageDialogService? messageDialogService = null,
                                   Action<Exception>? onFailed = null)
    {
        ArgumentNullException.ThrowIfNull(take);
        ArgumentNullException.ThrowIfNull(saveFolderPath);

        Log.Model.Info($"Starting export of take #{take.Id} to path: {saveFolderPath}");

        if (string.IsNullOrEmpty(filename))
        {
            // A null or empty name falls back to the take's storage file name plus ".take".
            filename = $"{FileStorageService.GetTakeFileName(take)}.take";
        }

        var target = new FileInfo(Path.Combine(saveFolderPath.FullName, filename));
        return Export(take, target, options, messageDialogService, onFailed);
    }

    /// <summary>
    /// Exports the take to the specified target file path.
    /// </summary>
    public static FileInfo? Export(Take take,
                                   FileInfo destinationFile,
                                   TakeExporterOptions? options = null,
                                   IMessageDialogService? messageDialogService = null,
                                   Action<Exception>? onFailed = null)
    {
        options ??= new TakeExporterOptions();

        // Asks only when the file exists, automatic overwrite is off and a dialog service was
        // given. With no dialog service an existing file is overwritten without asking.
        if (File.Exists(destinationFile.FullName) &&
            !options.OverwriteAutomatically &&
            messageDialogService != null &&
            messageDialogService.ShowQuestionDialog(
                "File exists",
                $"File '{destinationFile.Name}' already exists, overwrite?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
        {
            Log.Model.Warn("User declined to overwrite existing file.");
            return null;
        }

        // Creates any missing folders before anything is written.
        destinationFile.Directory?.Create();

        // Mapping happens outside the try blocks, so a mapping failure propagates and onFailed is
        // not called.
        var takeDto = TakeExportMapper.ToDto(take, options);

        // Holds the first handled failure. Each later step runs only while it is still null, so at
        // most one failure is reported.
        IOException? harmlessException = null;

        // The lock covers delete, create and write for this full path. It is released before the
        // failure dialog is shown.
        using (ExportDestinationLock.Acquire(destinationFile.FullName))
        {
            try
            {
                // Removes the old export up front. If it cannot be removed, creation is skipped
                // and the failure is reported as destination in use.
                DeleteExistingExport(destinationFile);
            }
            catch (TakeExportDestinationInUseException exception)
            {
                harmlessException = exception;
            }

            FileStream? zipStream = null;
            if (harmlessException == null)
            {
                try
                {
                    zipStream = CreateDestinationFile(destinationFile);
                }
                catch (IOException exception)
                {
                    harmlessException = exception;
                }
            }

            if (zipStream != null)
            {
                try
                {
                    // The using sits inside the try, so the stream is closed before the catch runs
                    // and DeletePartialExport can remove the file.
                    using (zipStream)
                    {
                        WriteTakeArchive(take, takeDto, zipStream);
                    }
                }
                catch (IOException exception)
                {
                    // Only write failures remove the file. A failed create leaves nothing to clean
                    // up.
                    DeletePartialExport(destinationFile);
                    harmlessException = exception;
                }
            }
        }

        if (harmlessException != null)
        {
            ReportExportFailure(harmlessException, take, messageDialogService);
            onFailed?.Invoke(harmlessException);
            return null;
        }

        return destinationFile;
    }

    private static void DeleteExistingExport(FileInfo destinationFile)
    {
        try
        {
            File.Delete(destinationFile.FullName);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Maps any delete failure to the in-use exception, which ReportExportFailure answers
            // with the file-in-use message.
            throw new TakeExportDestinationInUseException(destinationFile.FullName, exception);
        }
    }

    /// <summary>
    /// Whether an I/O failure means the disk behind the destination ran out of space.
    /// </summary>
    public static bool IsDiskFull(IOException exception)
    {
        return MotionCatalyst.Logging.DiskFull.IsDiskFull(exception);
    }

    private static void WriteTakeArchive(Take take, v16.Take takeDto, FileStream zipStream)
    {
        // leaveOpen keeps zipStream open when the archive is disposed and writes its central
        // directory. The caller's using then closes the stream.
        using (var output = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true, entryNameEncoding: Encoding.UTF8))
        {
            // data.xml is always the first entry. The media and data files follow it.
            var data = output.CreateEntry("data.xml", CompressionLevel.Optimal);

            using (var writer = new BinaryWriter(data.Open()))
            {
                // Write(byte[]) puts the raw bytes with no length prefix, so the entry is the
                // plain XML document.
                writer.Write(SerializeToXml(takeDto));
            }

            foreach (var filePath in GetFilePathsFromTakeEntityThatExist(take))
            {
                // Entries are named by file name only, so source folder structure is not kept in
                // the archive.
                var file = Path.GetFileName(filePath);
                var newEntry = output.CreateEntry(file, CompressionLevel.Optimal);

                using (var stream = newEntry.Open())
                using (var fileStream = OpenSourceFile(filePath))
                {
                    fileStream.CopyTo(stream);
                }
            }
        }
    }

    private static FileStream CreateDestinationFile(FileInfo destinationFile)
    {
        BeforeCreateDestination.Value?.Invoke(destinationFile.FullName);

        try
        {
            // FileMode.Create truncates an existing file or makes a new one.
            return new FileStream(destinationFile.FullName, FileMode.Create);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException || IsSharingOrLockViolation(exception))
        {
            throw new TakeExportDestinationInUseException(destinationFile.FullName, exception);
        }
    }

    private static bool IsSharingOrLockViolation(Exception exception)
    {
        // Subtracting the lower code and comparing as unsigned accepts exactly the two named
        // HResults. A difference of 0 or 1 passes. A value below the lower code wraps to a huge
        // unsigned number and fails.
        return exception is IOException &&
               unchecked((uint)(exception.HResult - ErrorSharingViolation)) <= (ErrorLockViolation - ErrorSharingViolation);
    }

    private static FileStream OpenSourceFile(string filePath)
    {
        try
        {
            return File.OpenRead(filePath);
        }
        catch (UnauthorizedAccessException exception)
        {
            throw new IOException($"The file '{filePath}' cannot be read: {exception.Message}", exception);
        }
    }

    private static void ReportExportFailure(IOException exception, Take take, IMessageDialogService? messageDialogService)
    {
        // The disk-full check runs before the in-use check, so it decides the message whenever it
        // matches.
        if (IsDiskFull(exception))
        {
            Log.Model.Warn(exception, $"Export of take #{take.Id} failed: not enough space on the disk.");
            messageDialogService?.ShowErrorDialog(
                "Export error",
                "Insufficient free disk space in the selected export location, please free up some space and try again");
            return;
        }

        if (exception is TakeExportDestinationInUseException)
        {
            Log.Model.Warn(exception, $"Export of take #{take.Id} failed: the existing file could not be replaced.");
            messageDialogService?.ShowErrorDialog(
                Loc.Service.GetString("Error.Title.ExportFailed"),
                Loc.Service.GetString("Error.Message.FileAlreadyInUse"));
            return;
        }

        // Fallback for every other IOException, including failures from opening source files and
        // writing the archive.
        Log.Model.Warn(
            exception,
            $"Export of take #{take.Id} failed: a file could not be read or written ({exception.GetType().Name}).");
        messageDialogService?.ShowErrorDialog(
            "Export error",
            "The recording could not be exported, because one of its files could not be read. Please try again.");
    }

    private static void DeletePartialExport(FileInfo destinationFile)
    {
        // The export failed midway, so what is left behind is a truncated file that cannot be
        // imported. Removing it stops the user from picking it up as an actual recording. A failure
        // to delete cannot be surfaced either, since the user is already being told the export
        // failed, so report it just in the log.
        try
        {
            File.Delete(destinationFile.FullName);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Log.Model.Warn(exception, $"Could not delete the incomplete take export {destinationFile.FullName}.");
        }
    }

    private static byte[] SerializeToXml<T>(T obj)
    {
        var settings = new System.Xml.XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
        var stream = new MemoryStream();

        using (var writer = System.Xml.XmlWriter.Create(stream, settings))
        {
            if (writer == null)
            {
                throw new InvalidOperationException("XmlWriter.Create() returned null");
            }

            // Uses the runtime type, not T, so the serializer sees the object's actual class. A
            // null obj throws here.
            var serializer = new XmlSerializer(obj!.GetType());
            serializer.Serialize(writer, obj);

            return stream.ToArray();
        }
    }

    private static string[] GetFilePathsFromTakeEntityThatExist(Take take)
    {
        // Every file path the take refers to, drawn from videos, thumbnails, force plates,
        // pressure pads, motion captures and the launch monitor.
        var hardwareData = take.Data;

        return
        new[]
            {
                hardwareData.Videos.Select(x => x.VideoFilePathAbsolute),
                hardwareData.Videos.Select(x => x.ThumbnailFilePathAbsolute),
                hardwareData.ForcePlates.Select(x => x.FilePathAbsolute),
                hardwareData.PressurePads.Select(x => x.FilePathAbsolute),
                hardwareData.MotionCaptures.Select(x => x.DataFilePathAbsolute),
                new[]
                    {
                        hardwareData.LaunchMonitor?.BallTrajectoryFilePathAbsolute,
                        hardwareData.LaunchMonitor?.ClubTrajectoryFilePathAbsolute,
                    }
            }
            .SelectMany(x => x)
            .Where(x => File.Exists(x))
            .ToArray();
    }

    private sealed class ClearBeforeCreateDestination : IDisposable
    {
        public void Dispose()
        {
            // Clears the hook for the current async flow only.
            BeforeCreateDestination.Value = null;
        }
    }
}
