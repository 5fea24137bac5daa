using System;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Core;

/// <summary>
/// Utilities for unpacking packed Bayer pixel formats.
///
/// Packed formats compress multiple pixels into fewer bytes:
/// - Bayer10p: 5 bytes per 4 pixels (10 bits per pixel)
/// - Bayer10Packed: 5 bytes per 4 pixels (different byte order)
/// - Bayer12p/Packed: 3 bytes per 2 pixels (12 bits per pixel)
///
/// This helper provides unpacking to UInt16 format for GPU upload.
/// </summary>
public static class BayerUnpackHelper
{
    /// <summary>
    /// Unpacks Bayer10p format to 16-bit values.
    ///
    /// Format: 5 bytes hold 4 pixels (10 bits each)
    /// [Byte0][Byte1][Byte2][Byte3][Byte4]
    /// Pixel0: Byte0 + (Byte1 &amp; 0x03) &lt;&lt; 8
    /// Pixel1: (Byte1 &gt;&gt; 2) + (Byte2 &amp; 0x0F) &lt;&lt; 6
    /// Pixel2: (Byte2 &gt;&gt; 4) + (Byte3 &amp; 0x3F) &lt;&lt; 4
    /// Pixel3: (Byte3 &gt;&gt; 6) + Byte4 &lt;&lt; 2
    /// </summary>
    public static unsafe void Unpack10pTo16(
        ReadOnlySpan<byte> packed,
        Span<ushort> unpacked,
        int width,
        int height)
    {
        // Zero or negative sizes are rejected before any buffer math so pixelCount is never zero
        // or negative below.
        if (width <= 0 || height <= 0)
            throw new ArgumentException("Width and height must be positive");

        // Validate dimensions aren't overflowing
        long totalPixels = (long)width * height;
        // The product is taken in long first; a 50000 x 50000 image gives 2.5e9, which would wrap
        // in int.
        if (totalPixels > int.MaxValue)
            throw new ArgumentException("Image dimensions too large");

        // Safe in int now that the long check has passed.
        int pixelCount = width * height;
        if (unpacked.Length < pixelCount)
            throw new ArgumentException($"Unpacked buffer too small: need {pixelCount}, got {unpacked.Length}");

        // 5 bytes per 4 pixels
        int expectedPackedSize = ((pixelCount + 3) / 4) * 5;
        // The size rounds up to whole groups: 10 pixels need 3 groups, 15 bytes, so the tail loop
        // may read a full group.
        if (packed.Length < expectedPackedSize)
            throw new ArgumentException($"Packed buffer too small: need {expectedPackedSize}, got {packed.Length}");

        fixed (byte* pPacked = packed)
        fixed (ushort* pUnpacked = unpacked)
        {
            byte* src = pPacked;
            ushort* dst = pUnpacked;
            int remaining = pixelCount;

            // Process 4 pixels (5 bytes) at a time
            while (remaining >= 4)
            {
                // Bits fill from the least significant end: byte 0 holds the low 8 bits of pixel
                // 0, and each following pixel continues where the last stopped.
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];
                byte b3 = src[3];
                byte b4 = src[4];

                dst[0] = (ushort)(b0 | ((b1 & 0x03) << 8));
                dst[1] = (ushort)((b1 >> 2) | ((b2 & 0x0F) << 6));
                dst[2] = (ushort)((b2 >> 4) | ((b3 & 0x3F) << 4));
                // Only the top two bits of b3 remain, so b4 supplies the upper eight bits of pixel
                // 3.
                dst[3] = (ushort)((b3 >> 6) | (b4 << 2));

                src += 5;
                dst += 4;
                remaining -= 4;
            }

            // Handle remainder
            if (remaining > 0)
            {
                // One to three pixels are left; the size check reserved a full 5-byte group, so
                // reading b0..b3 stays inside the buffer. Pixel 3 does not exist, so b4 is not
                // needed.
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];
                byte b3 = src[3];

                dst[0] = (ushort)(b0 | ((b1 & 0x03) << 8));
                if (remaining > 1)
                    dst[1] = (ushort)((b1 >> 2) | ((b2 & 0x0F) << 6));
                if (remaining > 2)
                    dst[2] = (ushort)((b2 >> 4) | ((b3 & 0x3F) << 4));
            }
        }
    }

    /// <summary>
    /// Unpacks Bayer10Packed format to 16-bit values.
    ///
    /// Format: 5 bytes hold 4 pixels (10 bits each), different bit layout from 10p
    /// </summary>
    public static unsafe void Unpack10PackedTo16(
        ReadOnlySpan<byte> packed,
        Span<ushort> unpacked,
        int width,
        int height)
    {
        // Same argument and size checks as Unpack10pTo16; only the bit layout differs.
        if (width <= 0 || height <= 0)
            throw new ArgumentException("Width and height must be positive");

        long totalPixels = (long)width * height;
        if (totalPixels > int.MaxValue)
            throw new ArgumentException("Image dimensions too large");

        int pixelCount = width * height;
        if (unpacked.Length < pixelCount)
            throw new ArgumentException($"Unpacked buffer too small: need {pixelCount}, got {unpacked.Length}");

        // Same rounding as 10p: 6 pixels need 2 groups, 10 bytes.
        int expectedPackedSize = ((pixelCount + 3) / 4) * 5;
        if (packed.Length < expectedPackedSize)
            throw new ArgumentException($"Packed buffer too small: need {expectedPackedSize}, got {packed.Length}");

        fixed (byte* pPacked = packed)
        fixed (ushort* pUnpacked = unpacked)
        {
            byte* src = pPacked;
            ushort* dst = pUnpacked;
            int remaining = pixelCount;

            // Process 4 pixels at a time
            while (remaining >= 4)
            {
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];
                byte b3 = src[3];
                byte b4 = src[4];

                // The first four bytes carry the high 8 bits of pixels 0..3, and byte 4 gathers
                // their low two bits, two bits per pixel from the bottom up. Example: b0=0xFF,
                // b4=0x01 gives 0x3FD.
                dst[0] = (ushort)((b0 << 2) | (b4 & 0x03));
                dst[1] = (ushort)((b1 << 2) | ((b4 >> 2) & 0x03));
                dst[2] = (ushort)((b2 << 2) | ((b4 >> 4) & 0x03));
                dst[3] = (ushort)((b3 << 2) | ((b4 >> 6) & 0x03));

                src += 5;
                dst += 4;
                remaining -= 4;
            }

            // Handle remainder
            if (remaining > 0)
            {
                // The low bits of every pixel sit in byte 4, so it is read even for a partial
                // group; the rounded-up size check keeps src[4] in bounds.
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];
                byte b4 = src[4];

                dst[0] = (ushort)((b0 << 2) | (b4 & 0x03));
                if (remaining > 1)
                    dst[1] = (ushort)((b1 << 2) | ((b4 >> 2) & 0x03));
                if (remaining > 2)
                    dst[2] = (ushort)((b2 << 2) | ((b4 >> 4) & 0x03));
            }
        }
    }

    /// <summary>
    /// Unpacks Bayer12p format to 16-bit values.
    ///
    /// Format: 3 bytes hold 2 pixels (12 bits each)
    /// [Byte0][Byte1][Byte2]
    /// Pixel0: Byte0 + (Byte1 &amp; 0x0F) &lt;&lt; 8
    /// Pixel1: (Byte1 &gt;&gt; 4) + Byte2 &lt;&lt; 4
    /// </summary>
    public static unsafe void Unpack12pTo16(
        ReadOnlySpan<byte> packed,
        Span<ushort> unpacked,
        int width,
        int height)
    {
        if (width <= 0 || height <= 0)
            throw new ArgumentException("Width and height must be positive");

        long totalPixels = (long)width * height;
        if (totalPixels > int.MaxValue)
            throw new ArgumentException("Image dimensions too large");

        // Checked above to fit in int.
        int pixelCount = width * height;
        if (unpacked.Length < pixelCount)
            throw new ArgumentException($"Unpacked buffer too small: need {pixelCount}, got {unpacked.Length}");

        // 3 bytes per 2 pixels
        int expectedPackedSize = ((pixelCount + 1) / 2) * 3;
        if (packed.Length < expectedPackedSize)
            throw new ArgumentException($"Packed buffer too small: need {expectedPackedSize}, got {packed.Length}");

        fixed (byte* pPacked = packed)
        fixed (ushort* pUnpacked = unpacked)
        {
            byte* src = pPacked;
            ushort* dst = pUnpacked;
            int remaining = pixelCount;

            // Process 2 pixels (3 bytes) at a time
            while (remaining >= 2)
            {
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];

                // Pixel 0 gets its low 8 bits from b0 and its high nibble from the low nibble of
                // b1. Pixel 1 gets the high nibble of b1 as its low bits and b2 as its high 8
                // bits.
                dst[0] = (ushort)(b0 | ((b1 & 0x0F) << 8));
                dst[1] = (ushort)((b1 >> 4) | (b2 << 4));

                src += 3;
                dst += 2;
                remaining -= 2;
            }

            // Handle remainder (1 pixel)
            if (remaining == 1)
            {
                // An odd count leaves one pixel; the rounded-up size check reserved all three
                // bytes, and only two are needed.
                byte b0 = src[0];
                byte b1 = src[1];

                dst[0] = (ushort)(b0 | ((b1 & 0x0F) << 8));
            }
        }
    }

    /// <summary>
    /// Unpacks Bayer12Packed format to 16-bit values.
    /// </summary>
    public static unsafe void Unpack12PackedTo16(
        ReadOnlySpan<byte> packed,
        Span<ushort> unpacked,
        int width,
        int height)
    {
        if (width <= 0 || height <= 0)
            throw new ArgumentException("Width and height must be positive");

        long totalPixels = (long)width * height;
        if (totalPixels > int.MaxValue)
            throw new ArgumentException("Image dimensions too large");

        int pixelCount = width * height;
        if (unpacked.Length < pixelCount)
            throw new ArgumentException($"Unpacked buffer too small: need {pixelCount}, got {unpacked.Length}");

        // 3 bytes per 2 pixels
        int expectedPackedSize = ((pixelCount + 1) / 2) * 3;
        if (packed.Length < expectedPackedSize)
            throw new ArgumentException($"Packed buffer too small: need {expectedPackedSize}, got {packed.Length}");

        fixed (byte* pPacked = packed)
        fixed (ushort* pUnpacked = unpacked)
        {
            byte* src = pPacked;
            ushort* dst = pUnpacked;
            int remaining = pixelCount;

            // Process 2 pixels at a time
            while (remaining >= 2)
            {
                byte b0 = src[0];
                byte b1 = src[1];
                byte b2 = src[2];

                // Here whole bytes hold the high 8 bits: b0 and b2. b1 splits into the low
                // nibbles, the low half for pixel 0 and the high half for pixel 1. Example:
                // b0=0xAB, b1=0x0C gives 0xABC.
                dst[0] = (ushort)((b0 << 4) | (b1 & 0x0F));
                dst[1] = (ushort)((b2 << 4) | (b1 >> 4));

                src += 3;
                dst += 2;
                remaining -= 2;
            }

            // Handle remainder
            if (remaining == 1)
            {
                byte b0 = src[0];
                byte b1 = src[1];

                dst[0] = (ushort)((b0 << 4) | (b1 & 0x0F));
            }
        }
    }

    /// <summary>
    /// Calculates the expected packed buffer size in bytes for an image.
    /// </summary>
    public static int CalculatePackedBufferSize(int pixelCount, ImagePixelFormatEnum format)
    {
        switch (format)
        {
            case ImagePixelFormatEnum.Bayer10p_RGGB:
            case ImagePixelFormatEnum.Bayer10p_GRBG:
            case ImagePixelFormatEnum.Bayer10p_GBRG:
            case ImagePixelFormatEnum.Bayer10p_BGGR:
                return ((pixelCount + 3) / 4) * 5; // 5 bytes per 4 pixels

            case ImagePixelFormatEnum.Bayer10Packed_RGGB:
            case ImagePixelFormatEnum.Bayer10Packed_GRBG:
            case ImagePixelFormatEnum.Bayer10Packed_GBRG:
            case ImagePixelFormatEnum.Bayer10Packed_BGGR:
                return ((pixelCount + 3) / 4) * 5;

            case ImagePixelFormatEnum.Bayer12p_RGGB:
            case ImagePixelFormatEnum.Bayer12p_GRBG:
            case ImagePixelFormatEnum.Bayer12p_GBRG:
            case ImagePixelFormatEnum.Bayer12p_BGGR:
            case ImagePixelFormatEnum.Bayer12Packed_RGGB:
            case ImagePixelFormatEnum.Bayer12Packed_GRBG:
            case ImagePixelFormatEnum.Bayer12Packed_GBRG:
            case ImagePixelFormatEnum.Bayer12Packed_BGGR:
                return ((pixelCount + 1) / 2) * 3; // 3 bytes per 2 pixels

            // Unpacked 8/10/12/16-bit formats have no group size here and throw.
            default:
                throw new ArgumentException($"Not a packed format: {format}", nameof(format));
        }
    }

    /// <summary>
    /// Unpacks a packed Bayer buffer to UInt16 based on the given format.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void UnpackToUInt16(
        ReadOnlySpan<byte> packed,
        Span<ushort> unpacked,
        int width,
        int height,
        ImagePixelFormatEnum format)
    {
        switch (format)
        {
            case ImagePixelFormatEnum.Bayer10p_RGGB:
            case ImagePixelFormatEnum.Bayer10p_GRBG:
            case ImagePixelFormatEnum.Bayer10p_GBRG:
            case ImagePixelFormatEnum.Bayer10p_BGGR:
                Unpack10pTo16(packed, unpacked, width, height);
                break;

            case ImagePixelFormatEnum.Bayer10Packed_RGGB:
            case ImagePixelFormatEnum.Bayer10Packed_GRBG:
            case ImagePixelFormatEnum.Bayer10Packed_GBRG:
            case ImagePixelFormatEnum.Bayer10Packed_BGGR:
                Unpack10PackedTo16(packed, unpacked, width, height);
                break;

            case ImagePixelFormatEnum.Bayer12p_RGGB:
            case ImagePixelFormatEnum.Bayer12p_GRBG:
            case ImagePixelFormatEnum.Bayer12p_GBRG:
            case ImagePixelFormatEnum.Bayer12p_BGGR:
                Unpack12pTo16(packed, unpacked, width, height);
                break;

            case ImagePixelFormatEnum.Bayer12Packed_RGGB:
            case ImagePixelFormatEnum.Bayer12Packed_GRBG:
            case ImagePixelFormatEnum.Bayer12Packed_GBRG:
            case ImagePixelFormatEnum.Bayer12Packed_BGGR:
                Unpack12PackedTo16(packed, unpacked, width, height);
                break;

            default:
                throw new ArgumentException($"Unsupported packed format: {format}", nameof(format));
        }
    }
}
