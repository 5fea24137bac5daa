/*
 * Wraps a directory that is deleted on disposal unless delete was false, together with
 * TemporaryFile objects registered through AddTempFile. Disposal, explicit or from the finalizer,
 * first disposes each registered file. It then clears attributes on the files directly in the
 * directory and deletes the directory recursively, catching any exception. WithName builds the
 * path from a FilePlacementEnum root plus subfolder names. _isDisposed makes the cleanup run at
 * most once and makes AddTempFile throw afterwards, and every access to _tempFiles is locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;

namespace MelraLin.Utils.IO;

public sealed class TemporaryDirectory : IDisposable
{
    private readonly bool _delete;
    private bool _isDisposed;

    [NotNull]
    private readonly IList<TemporaryFile> _tempFiles = new List<TemporaryFile>();

    public TemporaryDirectory([NotNull] string dirPath, bool delete = true, bool ensureExists = true)
    {
        _delete = delete;
        Directory = new DirectoryInfo(dirPath);
        if (ensureExists)
        {
            Directory.Create();
        }
    }

    /// <summary>
    /// Unlike the string constructor, this one never creates the directory.
    /// </summary>
    public TemporaryDirectory(DirectoryInfo dirInfo, bool delete = true)
    {
        _delete = delete;
        Directory = dirInfo;
    }

    [NotNull]
    public DirectoryInfo Directory { get; }

    public string FullName => Directory.FullName;

    public string Name => Directory.Name;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            TryDelete();
        }
        finally
        {
            // The flag is set in finally, so a second Dispose or the finalizer returns early even
            // if cleanup threw.
            _isDisposed = true;
        }
    }

    ~TemporaryDirectory()
    {
        _ = Debugger.IsAttached;
        Dispose(false);
    }

    private void TryDelete()
    {
        // On the first call _isDisposed is still false, because Dispose sets it only after
        // TryDelete returns.
        if (_isDisposed || !_delete)
        {
            return;
        }

        var failed = new List<TemporaryFile>();
        lock (_tempFiles)
        {
            foreach (var tempFile in _tempFiles)
            {
                try
                {
                    tempFile.Dispose();
                }
                catch (Exception)
                {
                    // A file that throws is recorded and the loop goes on, so one failure stops
                    // neither the other files nor the directory deletion.
                    failed.Add(tempFile);
                }
            }
        }

        if (Debugger.IsAttached && failed.Any())
        {
            _ = string.Join("\n", failed.Select(x => x.FullName));
        }

        // The directory may not exist, for example when ensureExists was false and nothing created
        // it.
        if (!System.IO.Directory.Exists(Directory.FullName))
        {
            return;
        }

        try
        {
            foreach (var file in Directory.GetFiles())
            {
                // Clearing attributes lets Delete remove read-only files. Only top-level files get
                // this step, and nested ones are left to the recursive Delete.
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }

            Directory.Delete(true);
        }
        catch (Exception)
        {
            _ = Debugger.IsAttached;
        }
    }

    public static TemporaryDirectory WithName(FilePlacementEnum placement, [NotNull] params string[] subFolders)
    {
        if (subFolders is null)
        {
            throw new ArgumentNullException(nameof(subFolders));
        }

        return new TemporaryDirectory(GetDirectoryPath(placement, subFolders));
    }

    private static string GetDirectoryPath(FilePlacementEnum placement, [NotNull] IList<string> subFolders)
    {
        if (subFolders is null)
        {
            throw new ArgumentNullException(nameof(subFolders));
        }

        if (subFolders.IsEmpty())
        {
            throw new ArgumentException("Cannot be empty.", nameof(subFolders));
        }

        // Example: SystemTempFolder with subfolders "a" and "b" gives the temp path combined with
        // a/b. RelativeLocal leaves it relative to the current working directory.
        var subFoldersCombined = Path.Combine(subFolders.ToArray());
        return placement switch
        {
            FilePlacementEnum.RelativeLocal => subFoldersCombined,
            FilePlacementEnum.SystemTempFolder or FilePlacementEnum.ShortLivedTempDir => Path.Combine(Path.GetTempPath(), subFoldersCombined),
            FilePlacementEnum.LocalAppData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subFoldersCombined),
            _ => throw new NotImplementedException($"FilePlacementEnum: {placement}"),
        };
    }

    /// <summary>
    /// The caller's file is tracked, so it is disposed along with the directory even if it lies
    /// elsewhere.
    /// </summary>
    public TemporaryFile AddTempFile(TemporaryFile tempFile)
    {
        CheckDisposed();
        lock (_tempFiles)
        {
            _tempFiles.Add(tempFile);
        }

        return tempFile;
    }

    public TemporaryFile AddTempFile(string relativeFilePath)
    {
        CheckDisposed();
        lock (_tempFiles)
        {
            var fileInfo = Directory.GetFileInfo(relativeFilePath);
            var tempFile = new TemporaryFile(fileInfo.FullName, true);
            _tempFiles.Add(tempFile);
            return tempFile;
        }
    }

    public override string ToString()
    {
        return Directory.ToString();
    }

    private void CheckDisposed()
    {
        if (_isDisposed)
        {
            throw new ObjectDisposedException("Disposed.");
        }
    }
}
