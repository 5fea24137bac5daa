namespace MelraLin.MotionCatalyst.Services.Files.FileStorage;

public static partial class StreamDurability
{
    /// <summary>
    /// Moves <paramref name="source"/> over <paramref name="destination"/> (overwriting it), then
    /// opens the moved file with <paramref name="openForFlush"/> and forces its data to physical
    /// disk. The opener is a parameter so the open can be replaced.
    /// </summary>
    internal static void MoveAndFlushToDisk(FileInfo source, FileInfo destination, Func<string, FileStream> openForFlush)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(destination);

        source.MoveTo(destination.FullName, overwrite: true);
        using (FileStream stream = openForFlush(destination.FullName))
        {
            stream.Flush(flushToDisk: true);
        }

        destination.Refresh();
    }
}
