using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;

namespace MelraLin.Video.Common.Extensions;

public static class NativeBufferExtensions
{
    public static bool AllValid( this IEnumerable< NativeBuffer > buffers )
    {
        // Avoids enumerating a lazy sequence twice.
        var array = buffers as IList< NativeBuffer > ?? buffers.ToList();
        // An empty or all-null set counts as not valid; nulls mixed with real buffers are ignored.
        if ( array.All( v => v == null ) )
        {
            return false;
        }

        return array.Where( v => v != null )
               .All( v => !v.IsInvalid && !v.IsClosed && v.Size > 0 );
    }

    /// <summary>
    /// Writes the whole buffer including any row padding.
    /// </summary>
    public static unsafe void WriteToFile( this NativeBuffer buffer, FileInfo outputFile )
    {
        using var outputstream = new FileStream( outputFile.FullName, FileMode.Create, FileAccess.Write );
        // Size is truncated to int, so buffers must stay under 2 GB.
        outputstream.Write( new Span< byte >( ( void* )buffer, ( int )( buffer.Size ) ) );
    }

    /// <summary>
    /// Writes only the pixel bytes of each row, dropping stride padding, from plane 0 only.
    /// </summary>
    public static unsafe void WriteRawFrameWithoutPadding( this IVideoFrame frame, string outputPath )
    {
        var image     = frame.Image;
        var width     = image.MediaType.Size.Width;
        var height    = image.MediaType.Size.Height;
        var pixelFormat = image.MediaType.ImageFormat.PixelFormat;

        // Get the native buffer
        var buffer = image[ 0 ];
        var lineSize = image.GetLineSize(0);

        // For Bayer and gray formats, use their line size; other formats take as many whole bytes
        // per pixel as the line size holds, as its padding is shorter than the width (e.g. 3 for
        // 24-bit colour)
        var bufferLineSize = pixelFormat.IsBayerFormat() 
            ? pixelFormat.GetBayerLineSize( width )
            : pixelFormat.IsGrayFormat() ? pixelFormat.GetGrayLineSize( width ) : lineSize / width * width;

        using var outputStream = new FileStream( outputPath, FileMode.Create, FileAccess.Write );

        var sourcePtr = (byte*)buffer.DangerousGetHandle();
        
        // If line sizes match, write the entire buffer at once
        if ( lineSize == bufferLineSize )
        {
            // Example: width 1920, height 1080 and no padding writes 2,073,600 bytes in one call.
            var totalBytes = bufferLineSize * height;
            var span = new Span<byte>( sourcePtr, totalBytes );
            outputStream.Write( span );
        }
        else
        {
            // Write line by line, skipping padding
            for ( int row = 0; row < height; row++ )
            {
                // Each row starts lineSize bytes after the previous one, for example 2048 for a
                // 1920-byte row with 128 bytes of padding.
                var rowSourcePtr = sourcePtr + row * lineSize;
                var rowSpan = new Span<byte>( rowSourcePtr, bufferLineSize );
                outputStream.Write( rowSpan );
            }
        }
    }
}
