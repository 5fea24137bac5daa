using System.Collections.Concurrent;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage;

/// <summary>
/// Helpers for making file writes durable on disk.
/// </summary>
public static partial class StreamDurability
{
    // Warn at most once per stream type, for the life of the process (a full
    // restart resets it, which is why this lives in a static field).
    private static readonly ConcurrentDictionary<Type, bool> WarnedStreamTypes = new();

    /// <summary>
    /// Resets the once-per-type warning memory.
    /// </summary>
    internal static void ResetWarnedStreamTypes() => WarnedStreamTypes.Clear();

    /// <summary>
    /// Flushes data to disk.
    /// </summary>
    internal static void FlushToDisk(Stream stream)
    {
        // Only a FileStream can force its data to physical media; other streams are flushed to
        // their own buffers only.
        if (stream is FileStream fs)
        {
            fs.Flush(flushToDisk: true);
            return;
        }
        // TryAdd succeeds once per stream type, so the warning is logged the first time that type
        // is seen.
        if (WarnedStreamTypes.TryAdd(stream.GetType(), true))
        {
            Log.Model.Warn(
                $"{stream.GetType().Name} is not a file stream, so its data is flushed but not forced to disk.");
        }
        stream.Flush();
    }
    
    /// <summary>
    /// Moves <paramref name="source"/> over <paramref name="destination"/> (overwriting it),
    /// then forces the file's data to physical disk.
    /// </summary>
    public static void MoveAndFlushToDisk(this FileInfo source, FileInfo destination)
        => MoveAndFlushToDisk(source, destination, OpenForFlush);

    /// <summary>
    /// Opens the file with write access so it can be flushed to disk, sharing it
    /// with concurrent readers, writers and deleters.
    /// </summary>
    internal static FileStream OpenForFlush(string path) =>
        new(path, FileMode.Open, FileAccess.Write,
            FileShare.ReadWrite | FileShare.Delete);
}
