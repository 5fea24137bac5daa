/*
 * Wraps a DirectShow AMMediaType in a copy this object owns. It works out the pixel format from
 * the bitmap header's compression code, falling back to the subtype GUID. From the format block it
 * derives frame size, bottom-up orientation, pixel aspect ratio, and the colour range and colour
 * space carried in the VIDEOINFOHEADER2 control flags. The result is exposed as an ImageMediaType,
 * also through an implicit conversion. Header structs are parsed from the format block on first
 * read and cached. Dispose or the finalizer frees the owned copy once, while a constructor that
 * rejects the pixel format frees it itself.
 */
using DirectShowLib;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Win32.InteropHelpers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

// https://docs.microsoft.com/en-us/windows/win32/medfound/video-subtype-guids
// https://docs.microsoft.com/en-us/windows/win32/api/d3d9types/ne-d3d9types-d3dformat
// https://docs.microsoft.com/en-us/windows/win32/api/d3d9types/ns-d3d9types-d3dcolorvalue

namespace MelraLin.Video.DirectShow;

public sealed class MediaTypeDS : IDisposable
{
    /// <summary>
    /// When this bit is set in VIDEOINFOHEADER2.ControlFlags, the higher bits hold DXVA extended
    /// colour fields.
    /// </summary>
    private const long AMCONTROL_COLORINFO_PRESENT = 0x00000080L;
    private const int DXVA_ExtColorData_ShiftBase = 8;

    /// <summary>
    /// The shift member shares the enum with the field values: the range is a 3-bit field starting
    /// at bit 12.
    /// </summary>
    private enum DXVA_NominalRange
    {
        DXVA_NominalRangeShift = 12,
        DXVA_NominalRange_Unknown = 0,
        DXVA_NominalRange_0_255 = 1,
        DXVA_NominalRange_16_235 = 2,
        DXVA_NominalRange_48_208 = 3
    }

    private enum DXVA_SampleFormat
    {
        DXVA_SampleFormatMask = 0xFF,
        DXVA_SampleUnknown = 0,
        DXVA_SamplePreviousFrame = 1,
        DXVA_SampleProgressiveFrame = 2,
        DXVA_SampleFieldInterleavedEvenFirst = 3,
        DXVA_SampleFieldInterleavedOddFirst = 4,
        DXVA_SampleFieldSingleEven = 5,
        DXVA_SampleFieldSingleOdd = 6,
        DXVA_SampleSubStream = 7
    }

    /// <summary>
    /// Primaries are a 5-bit field starting at bit 22 of the control flags.
    /// </summary>
    private enum DXVA_VideoPrimaries
    {
        DXVA_VideoPrimariesShift = 22,
        DXVA_VideoPrimaries_Unknown = 0,
        DXVA_VideoPrimaries_reserved = 1,
        DXVA_VideoPrimaries_BT709 = 2,
        DXVA_VideoPrimaries_BT470_2_SysM = 3,
        DXVA_VideoPrimaries_BT470_2_SysBG = 4,
        DXVA_VideoPrimaries_SMPTE170M = 5,
        DXVA_VideoPrimaries_SMPTE240M = 6,
        DXVA_VideoPrimaries_EBU3213 = 7,
        DXVA_VideoPrimaries_SMPTE_C = 8
    }

    /// <summary>
    /// Ensures the owned media type is freed only once across Dispose and the finalizer.
    /// </summary>
    private bool _disposed = false;
    /// <summary>
    /// Filled on the first read of the matching property, then reused.
    /// </summary>
    private VideoInfoHeader? _videoInfoHeader;
    private VideoInfoHeader2? _videoInfoHeader2;

    /// <summary>
    /// Keeps its own copy of the media type (the caller frees its own), and reads the frame size,
    /// orientation, aspect ratios, pixel format and colour information from the format block.
    /// Throws ArgumentException when the pixel format is not one the app knows.
    /// </summary>
    public MediaTypeDS(AMMediaType amMediaType)
    {
        ArgumentNullException.ThrowIfNull(amMediaType, nameof(amMediaType));
        // The copy lets the caller free its own media type independently; this instance frees the
        // copy on Dispose.
        this.AMMediaType = CloneAmMediaType(amMediaType);
        this.DSPixelFormat = GetDSImagePixelFormatFromAmMediaType(this.AMMediaType);
        var pixelFormat = this.DSPixelFormat.GetImagePixelFormatFromDSImagePixelFormatEnum(out var mustSwapUv);
        if (pixelFormat == ImagePixelFormatEnum.Unknown)
        {
            // No Dispose will run on an object whose constructor throws, so the copy is freed
            // here, and the finalizer is suppressed so it isn't freed twice.
            DsUtils.FreeAMMediaType(this.AMMediaType);
            GC.SuppressFinalize(this);
            throw new ArgumentException($"Unknown pixel format {this.DSPixelFormat} (subtype {amMediaType.subType})", nameof(amMediaType));
        }
        this.MustSwapUv = mustSwapUv;

        // With neither header present, the default header gives a 0x0 size and IsFlipped stays
        // false.
        var bmiHeader = this.VideoInfoHeader2?.BmiHeader ?? this.VideoInfoHeader?.BmiHeader ?? default;
        // Uncompressed RGB with a positive height is stored bottom-up; other formats are top-down.
        this.IsFlipped = bmiHeader.Height > 0 && (bmiHeader.Compression == 0 || bmiHeader.Compression == 3);
        // Abs turns a negative (top-down) height into a positive size.
        this.Size = new Size(bmiHeader.Width, Math.Abs(bmiHeader.Height));

        // VIDEOINFOHEADER2 carries the picture aspect ratio; without it pixels are square.
        var header2 = this.VideoInfoHeader2;
        // Example: 720x480 with a 4:3 picture ratio gives (4*480)/(3*720) = 1920/2160; zero ratios
        // or zero size leave the default.
        var pixelAspect = header2 is { PictAspectRatioX: > 0, PictAspectRatioY: > 0 } && this.Size.Width > 0 && this.Size.Height > 0
            ? new Rational((long)header2.PictAspectRatioX * this.Size.Height, (long)header2.PictAspectRatioY * this.Size.Width)
            : default;

        ColorRange? colorRange = null;
        ColorSpace? colorSpace = null;
        if (header2 is not null && (header2.ControlFlags & AMCONTROL_COLORINFO_PRESENT) != 0)
        {
            // The DXVA extended format sits in the control flags at the DXVA field positions.
            var nominalRange = (DXVA_NominalRange)((header2.ControlFlags & DXVAColorMask(3, (int)DXVA_NominalRange.DXVA_NominalRangeShift)) >> (int)DXVA_NominalRange.DXVA_NominalRangeShift);
            // Unknown (0), 48-208 (3) and any other value leave the range null.
            colorRange = nominalRange switch
            {
                DXVA_NominalRange.DXVA_NominalRange_0_255 => ColorRange.FullRange,
                DXVA_NominalRange.DXVA_NominalRange_16_235 => ColorRange.Limited,
                _ => null
            };
            // Mask is 0x1F << 22, which covers bits 22 to 26.
            var primaries = (DXVA_VideoPrimaries)((header2.ControlFlags & DXVAColorMask(5, (int)DXVA_VideoPrimaries.DXVA_VideoPrimariesShift)) >> (int)DXVA_VideoPrimaries.DXVA_VideoPrimariesShift);
            // The three BT.470/SMPTE 170M primaries all map to BT_601; unlisted primaries leave
            // the space null.
            colorSpace = primaries switch
            {
                DXVA_VideoPrimaries.DXVA_VideoPrimaries_BT709 => ColorSpace.BT_709,
                DXVA_VideoPrimaries.DXVA_VideoPrimaries_BT470_2_SysM or DXVA_VideoPrimaries.DXVA_VideoPrimaries_BT470_2_SysBG
                    or DXVA_VideoPrimaries.DXVA_VideoPrimaries_SMPTE170M => ColorSpace.BT_601,
                _ => null
            };
        }

        // Range and space stay null when the colour-info flag is absent.
        this.ImageFormat = new ImageFormat(pixelFormat, colorRange, colorSpace, this.Size);
        this.ImageMediaType = new ImageMediaType(this.ImageFormat, this.Size, this.IsFlipped, pixelAspect);
        this.StorageAR = this.ImageMediaType.StorageAR;
        this.DisplayAR = this.ImageMediaType.DisplayAR;
    }

    ~MediaTypeDS() => Dispose(false);

    public AMMediaType AMMediaType { get; private set; }
    public Rational DisplayAR { get; }
    public DSImagePixelFormatEnum DSPixelFormat { get; private set; }

    /// <summary>
    /// AvgTimePerFrame is in 100 ns units, the same as TimeSpan ticks: 333333 gives 0.0333333 s,
    /// which is about 30.00 fps. Returns 0 when unknown or not positive.
    /// </summary>
    public double FrameRate
    {
        get
        {
            if (this.VideoInfoHeader is null)
                return 0.0;
            return this.VideoInfoHeader.AvgTimePerFrame <= 0
                ? 0.0
                : 1.0 / TimeSpan.FromTicks(this.VideoInfoHeader.AvgTimePerFrame).TotalSeconds;
        }
    }

    /// <summary>
    /// Only a VideoInfo2 format block carries interlace flags.
    /// </summary>
    public AMInterlace? InterlaceFlags
    {
        get
        {
            if (this.AMMediaType.formatType != FormatType.VideoInfo2)
                return null;
            return this.VideoInfoHeader2?.InterlaceFlags;
        }
    }

    public bool IsFlipped { get; }
    /// <summary>
    /// Bit 0 of the interlace flags marks interlaced content.
    /// </summary>
    public bool IsInterlaced => this.InterlaceFlags is not null && ((int)this.InterlaceFlags.Value & 1) == 1;
    public bool MustSwapUv { get; private set; }
    public Size Size { get; }
    public Rational StorageAR { get; }
    public ImageFormat ImageFormat { get; }

    /// <summary>
    /// Returns null for format types other than VideoInfo and VideoInfo2.
    /// </summary>
    public VideoInfoHeader? VideoInfoHeader
    {
        get
        {
            if (!(this.AMMediaType.formatType == FormatType.VideoInfo || this.AMMediaType.formatType == FormatType.VideoInfo2))
                return null;
            return this._videoInfoHeader
                ??= StructHelpers.PtrToStruct<VideoInfoHeader>(this.AMMediaType.formatPtr);
        }
    }

    public VideoInfoHeader2? VideoInfoHeader2
    {
        get
        {
            if (this.AMMediaType.formatType != FormatType.VideoInfo2)
                return null;
            return this._videoInfoHeader2
                ??= StructHelpers.PtrToStruct<VideoInfoHeader2>(this.AMMediaType.formatPtr);
        }
    }

    public ImageMediaType ImageMediaType { get; }

    public static implicit operator ImageMediaType(MediaTypeDS s) => s.ImageMediaType;

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Adds the FourCC text when the subtype GUID yields a non-blank one.
    /// </summary>
    public override string ToString()
    {
        uint? fourcc = DSImagePixelFormat.GetFourCCFromGuid(this.AMMediaType.subType);
        var fourccString = fourcc is not null ? DSImagePixelFormat.GetStringFromFourCC(fourcc.Value) : string.Empty;
        string formatString;
        if (!string.IsNullOrWhiteSpace(fourccString))
            formatString = $"{this.ImageFormat} ({fourccString})";
        else
        {
            ImageFormat imageFormat1 = this.ImageFormat;
            formatString = imageFormat1.ToString();
        }
        return $"MediaTypeDS(Format {formatString}, Resolution {this.Size.Width}x{this.Size.Height}, FrameRate {FrameRate:0.00}, Sample AR {this.StorageAR.Numerator}/{this.StorageAR.Denominator}, Display AR {this.DisplayAR.Numerator}/{this.DisplayAR.Denominator})";
    }

    /// <summary>
    /// Deep-copies the format block into CoTaskMem memory so it can later be freed with
    /// FreeAMMediaType. unkPtr is cleared, so no COM pointer is shared with the source.
    /// </summary>
    private static AMMediaType CloneAmMediaType([NotNull] AMMediaType amMediaType)
    {
        ArgumentNullException.ThrowIfNull(amMediaType, nameof(amMediaType));
        var amMediaType1 = new AMMediaType()
        {
            fixedSizeSamples = amMediaType.fixedSizeSamples,
            formatPtr = amMediaType.formatPtr != IntPtr.Zero ? Marshal.AllocCoTaskMem(amMediaType.formatSize) : IntPtr.Zero,
            formatSize = amMediaType.formatSize,
            formatType = amMediaType.formatType,
            majorType = amMediaType.majorType,
            sampleSize = amMediaType.sampleSize,
            subType = amMediaType.subType,
            temporalCompression = amMediaType.temporalCompression,
            unkPtr = IntPtr.Zero
        };
        if (amMediaType1.formatPtr != IntPtr.Zero)
            Vanara.PInvoke.Kernel32.RtlCopyMemory(amMediaType1.formatPtr, amMediaType.formatPtr, (Vanara.PInvoke.SizeT)amMediaType.formatSize);
        return amMediaType1;
    }

    /// <summary>
    /// Low n bits set: for n = 3, -1 &lt;&lt; 3 is ...11111000, and its complement is 7.
    /// </summary>
    private static int DXVABitMask(int n) => ~(-1 << n);

    /// <summary>
    /// Example: bits 5 and base 22 give 0x1F &lt;&lt; 22 = 0x07C00000.
    /// </summary>
    private static int DXVAColorMask(int bits, int __base) => DXVABitMask(bits) << __base;

    /// <summary>
    /// Tries the bitmap header's compression code first. It falls back to the subtype GUID when the
    /// format block is missing or unrecognised.
    /// </summary>
    public static DSImagePixelFormatEnum GetDSImagePixelFormatFromAmMediaType([NotNull] AMMediaType amMediaType)
    {
        ArgumentNullException.ThrowIfNull(amMediaType, nameof(amMediaType));
        if (amMediaType.formatType == FormatType.VideoInfo)
        {
            var videoInfoHeader = StructHelpers.PtrToStruct<VideoInfoHeader>(amMediaType.formatPtr);
            if (videoInfoHeader is not null && GetDSImagePixelFormatFromBitmapInfoHeader(videoInfoHeader.BmiHeader, out var format))
                return format;
        }
        else if (amMediaType.formatType == FormatType.VideoInfo2)
        {
            var videoInfoHeader = StructHelpers.PtrToStruct<VideoInfoHeader2>(amMediaType.formatPtr);
            if (videoInfoHeader is not null && GetDSImagePixelFormatFromBitmapInfoHeader(videoInfoHeader.BmiHeader, out var format))
                return format;
        }
        return DSImagePixelFormat.FromDSGuid(amMediaType.subType);
    }

    private static bool GetDSImagePixelFormatFromBitmapInfoHeader(
      BitmapInfoHeader bitmapInfoHeader,
      out DSImagePixelFormatEnum dsImagePixelFormat)
    {
        // FourCC table matches are checked before the RGB rules, so a listed compression code
        // always wins.
        foreach (var pair in DSImagePixelFormat.DSFourCCMapping)
        {
            foreach (uint num in pair.Value)
            {
                if (bitmapInfoHeader.Compression == num)
                {
                    dsImagePixelFormat = pair.Key;
                    return true;
                }
            }
        }
        // For uncompressed (0) and bitfield (3) RGB, the format follows from bit depth alone. Any
        // other depth, or 16-bit bitfields, ends as Unknown so the subtype decides.
        if (bitmapInfoHeader.Compression == 0U || bitmapInfoHeader.Compression == 3U)
        {
            switch (bitmapInfoHeader.BitCount)
            {
                case 1:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB1;
                    return true;
                case 4:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB4;
                    return true;
                case 8:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB8;
                    return true;
                case 16 when bitmapInfoHeader.Compression == 0U:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB16_555;
                    return true;
                case 24:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB24;
                    return true;
                case 32:
                    dsImagePixelFormat = DSImagePixelFormatEnum.RGB32;
                    return true;
            }
        }
        dsImagePixelFormat = DSImagePixelFormatEnum.Unknown;
        return false;
    }

    /// <summary>
    /// Frees the unmanaged copy on both the Dispose and the finalizer paths.
    /// </summary>
    private void Dispose(bool freeManagedResources)
    {
        if (!this._disposed)
        {
            DsUtils.FreeAMMediaType(this.AMMediaType);
            this._disposed = true;
        }
    }
}
