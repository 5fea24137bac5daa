/*
 * Writes an image's raw bytes to a file by copying each of its native buffers, in order, into one
 * stream with no header.
 */
using System.IO;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;

namespace MelraLin.Video.Common.Extensions;

public static class NativeImageExtensions {
    public static void WriteToFileRaw(this NativeImageBase image, FileInfo file) {
        using (FileStream fs = file.OpenWrite()) {
            foreach (NativeBufferBase buffer in image.Buffers) {
                buffer.CopyTo(fs);
            }
        }
    }
}
