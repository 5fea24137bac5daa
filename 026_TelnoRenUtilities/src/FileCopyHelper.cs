/*
 * Copies files in 1 MiB chunks and reports progress through OnProgressChanged, whose handlers can
 * cancel by setting the ref flag. CopyWithProgress copies one file and removes a destination it
 * failed to finish; BatchCopy copies many files in parallel against a shared byte counter.
 * Destinations open with CreateNew, so an existing file makes the copy throw. OnComplete fires
 * only after a copy ends without cancellation or error.
 */
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities;

public sealed class FileCopyHelper
{
    public delegate void ProgressChangeDelegate(double percentage, ref bool cancel);

    public delegate void Completedelegate();

    public FileCopyHelper()
    {
        // Empty handlers keep both events non-null from construction on.
        OnProgressChanged += (a, ref b) => { };
        OnComplete += () => { };
    }

    /// <summary>
    /// Set when <see cref="CopyWithProgress"/> failed and the partly written destination could not be removed, so a
    /// half-written file may remain.
    /// </summary>
    public bool PartialCopyLeftBehind { get; private set; }

    /// <summary>True when <see cref="CopyWithProgress"/> created the destination file itself.</summary>
    public bool CreatedDestination { get; private set; }

    public event ProgressChangeDelegate OnProgressChanged;
    public event Completedelegate OnComplete;

    /// <summary>
    /// Copy a file from @source to @dest.  Filename of dest should probably
    /// match the origin.  Calls <see cref="OnProgressChanged"/>
    /// </summary>
    /// <param name="source">An existing file.</param>
    /// <param name="dest">A file to be created.</param>
    public void CopyWithProgress(string source, string dest)
    {
        byte[] buffer = new byte[1024*1024];
        PartialCopyLeftBehind = false;
        CreatedDestination = false;
        long totalBytes = 0;
        long total = GetTotalSize([source]);

        using (FileStream sourceFile = File.OpenRead(source))
        {
            // CreateNew throws here if dest exists, before CreatedDestination is set and outside
            // the try, so a file that was already there is never deleted.
            FileStream destFile = new FileStream(dest, FileMode.CreateNew, FileAccess.Write);
            CreatedDestination = true;
            try
            {
                using (destFile)
                {
                    int bytesRead;

                    while ((bytesRead = sourceFile.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Interlocked.Add(ref totalBytes, bytesRead);
                        // Passed as a fraction: after the first 1 MiB chunk of a 4 MiB file this
                        // is 0.25.
                        double percentage = (double)totalBytes / total;

                        destFile.Write(buffer, 0, bytesRead);

                        bool cancel = false;

                        // A handler sets cancel to true to abort; the resulting
                        // OperationCanceledException goes through the same cleanup as an I/O
                        // failure.
                        OnProgressChanged?.Invoke(percentage, ref cancel);

                        if (cancel)
                        {
                            throw new OperationCanceledException($"Copy of '{source}' was cancelled");
                        }
                    }
                }
            }
            catch
            {
                // Runs for cancellation and errors alike, after destFile has been closed;
                // PartialCopyLeftBehind is true only when the delete failed.
                PartialCopyLeftBehind = !TryDeletePartialCopy(dest);

                throw;
            }
        }

        OnComplete?.Invoke();
    }

    /// <summary>
    /// Removes a destination we created and then failed to finish writing. Returns true when nothing is left behind.
    /// </summary>
    private static bool TryDeletePartialCopy(string dest)
    {
        // Only IOException and UnauthorizedAccessException are logged and reported as false;
        // anything else propagates.
        try
        {
            File.Delete(dest);
            return true;
        }
        catch (IOException ex)
        {
            Log.Utilities.Warn(ex, $"Could not delete the partly copied file '{dest}'");
            return false;
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Utilities.Warn(ex, $"Could not delete the partly copied file '{dest}'");
            return false;
        }
    }

    public void BatchCopy(Dictionary<string, string> files)
    {
        long totalBytes = 0;
        long totalSize = GetTotalSize(files.Keys);

        // Files run concurrently, each with its own buffer; totalBytes is shared, so it changes
        // only through Interlocked.Add and progress covers all files together.
        ParallelLoopResult result = Parallel.ForEach(files, (currentFile, loopState) =>
        {
            byte[] buffer = new byte[1024 * 1024];
            bool stopped = false;

            using (FileStream sourceFile = File.OpenRead(currentFile.Key))
            {
                using (FileStream destFile = new FileStream(currentFile.Value, 
                           FileMode.CreateNew, FileAccess.Write))
                {
                    int bytesRead;

                    while ((bytesRead = sourceFile.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        long copiedBytes = Interlocked.Add(ref totalBytes, bytesRead);
                        // A percentage of the whole batch: 3 MiB copied of 12 MiB in total gives
                        // 25.
                        double percentage = copiedBytes * 100d / totalSize;

                        destFile.Write(buffer, 0, bytesRead);

                        bool cancel = false;

                        OnProgressChanged?.Invoke(percentage, ref cancel);
                        if (cancel)
                        {
                            // This stops the whole batch. No further files start, and
                            // OnComplete is not raised.
                            loopState.Stop();
                        }

                        // Checked after every chunk, so a Stop requested by any file's handler
                        // also halts the other files being copied.
                        if (loopState.IsStopped)
                        {
                            stopped = true;
                            break;
                        }
                    }
                }
            }

            // Only a file interrupted by Stop is deleted; files already finished stay, and the
            // result of the delete is ignored.
            if (stopped)
            {
                TryDeletePartialCopy(currentFile.Value);
            }
        });

        // IsCompleted is false after Stop, so cancellation surfaces here as
        // OperationCanceledException instead of OnComplete.
        if (!result.IsCompleted)
        {
            throw new OperationCanceledException("Batch copy was cancelled");
        }

        OnComplete?.Invoke();
    }

    private static long GetTotalSize(IEnumerable<string> files)
    {
        // Sums FileInfo.Length over the sources; a missing file throws when its Length is read.
        return files.Select(file => new FileInfo(file)).Select(info => info.Length).Sum();
    }
}
