/*
 * Computes the byte size of a locked bitmap's buffer as row stride times height.
 */
using System.Drawing.Imaging;

namespace MelraLin.Video.Common.Extensions; 

public static class BitmapDataExtensions {
    public static uint GetBufferSize(this BitmapData bitmapData) {
        return (uint)(bitmapData.Stride * bitmapData.Height);
    }
}
