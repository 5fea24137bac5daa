using System.Text;

namespace TelnoRen.Utilities;

public static class DurableFileWrite
{
    /// <summary>
    /// With throwOnInvalidBytes, a lone surrogate throws instead of being replaced. That passes
    /// through Write's catch, so the destination is untouched.
    /// </summary>
    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    private const string TempSuffix = ".tmp";

    /// <summary>
    /// Returns the temporary staging path for <paramref name="filePath"/>. The random suffix keeps concurrent writes out
    /// of each other's way and out of the way of any stale staging file from a crashed predecessor.
    /// </summary>
    private static string TemporaryPathFor(String filePath)
    {
        // The staging file sits beside the destination, for example "report.json.<random>.tmp", so
        // the final File.Move is a rename within the same directory.
        return filePath + "." + Path.GetRandomFileName() + TempSuffix;
    }

    /// <summary>
    /// Durably replaces <paramref name="filePath"/> with <paramref name="contents"/>: UTF-8 without a byte-order mark, the form
    /// JSON and YAML consumers expect.
    /// </summary>
    public static void WriteAllText(string filePath, string contents)
    {
        ArgumentNullException.ThrowIfNull(contents);

        Write(filePath, stream =>
        {
            // leaveOpen lets disposing the writer flush its buffered characters into the stream
            // without closing it before the flush to disk.
            using var writer = new StreamWriter(stream, Utf8NoBom, leaveOpen: true);
            writer.Write(contents);
        });
    }

    /// <summary>Durably replaces <paramref name="filePath"/> with <paramref name="contents"/>.</summary>
    public static void WriteAllBytes(string filePath, byte[] contents)
    {
        ArgumentNullException.ThrowIfNull(contents);
        Write(filePath, stream => stream.Write(contents, 0, contents.Length));
    }

    /// <summary>
    /// Durably replaces <paramref name="filePath"/>. The caller writes the full contents to the supplied stream; it is flushed
    /// to the device and renamed over the destination only once the whole write has succeeded.
    /// </summary>
    public static void Write(string filePath, Action<Stream> writeContent)
    {
        ArgumentNullException.ThrowIfNull(filePath);
        ArgumentNullException.ThrowIfNull(writeContent);

        string tempPath = TemporaryPathFor(filePath);

        // CreateNew throws instead of overwriting if a staging name already exists. FileShare.None
        // keeps readers off the half-written file. Because this is outside the try, a failure here
        // deletes nothing.
        FileStream stream = new(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);

        try
        {
            // The stream is closed before the move, because an open handle without delete sharing
            // would block the rename.
            using (stream)
            {
                writeContent(stream);

                // FlushToDisk also flushes the operating system's own write-behind cache.
                // A bare Flush() would only reach the operating system, which is exactly the gap a power cut slips through.
                // This is what turns an atomic replacement into a durable one.
                stream.Flush(flushToDisk: true);
            }

            // The final name only ever refers to a complete file. A reader has to see the old contents or the
            // new ones, never the write dying partway through.
            File.Move(tempPath, filePath, overwrite: true);
        }
        catch
        {
            // If writeContent, the flush or the move fails, the destination keeps its old
            // contents.
            TryDeleteTemporaryFile(tempPath);

            throw;
        }
    }

    /// <summary>
    /// Removes a temporary staging file. It makes a failed write leave no litter behind; it is not load-bearing for
    /// correctness, which is why a failure here does not mask the original exception.
    /// </summary>
    private static void TryDeleteTemporaryFile(string tempPath)
    {
        try
        {
            File.Delete(tempPath);
        }
        catch (IOException)
        {
            // A stray staging file is harmless, and re-throwing here would mask the exception that
            // sent us down this path.
        }
        catch (UnauthorizedAccessException)
        {
            // Best effort only, as with the IOException above.
        }
    }
}
