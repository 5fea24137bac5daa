/*
 * Wraps one Spinnaker SDK image as a single-buffer native image, and translates pixel formats
 * between the SDK enum and the program's own enum in both directions. The constructor reads
 * stride, width, height and pixel format from the held SDK image and hands them to the base type,
 * with the pixel memory wrapped in NativeBufferSpinnaker. The SDK-to-program lookup goes through
 * the SDK enum's name string into one switch table, so GetPixelFormat and TryGetPixelFormat always
 * agree: the first throws where the second returns false. ToSpinnakerPixelFormat is a separate
 * switch, so a format added to one direction must also be added to the other.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using SpinnakerNET;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Spinnaker
{
    // Single-buffer native image over a Spinnaker IManagedImage.
    internal sealed class SpinnakerNativeImage : MelraLin.Video.Core.NativeImage1
    {
        /// <summary>
        /// Every value is read from rawImage.Value during base argument evaluation, so rawImage
        /// must already hold an image. Stride, width and height are cast to int. An unsupported
        /// pixel format makes GetPixelFormat throw there, after the NativeBufferSpinnaker argument
        /// has been built, and no instance is created.
        /// </summary>
        public SpinnakerNativeImage(
            ImageMediaType mediaType,
            Ref<IManagedImage> rawImage)
            : base(
                mediaType,
                nativeBuffer: new NativeBufferSpinnaker(rawImage),
                lineSize: (int)rawImage.Value.Stride,
                new NativeImageSize(
                    new Size((int)rawImage.Value.Width, (int)rawImage.Value.Height),
                    PixelFormat: GetPixelFormat(rawImage.Value.PixelFormat),
                    Align: 1)
            )
        {
        }

        /// <summary>
        /// Throwing form of TryGetPixelFormat. The exception gets the format attached through
        /// AddData twice, once as its name text and once as the enum value.
        /// </summary>
        public static ImagePixelFormatEnum GetPixelFormat(PixelFormatEnums pixelFormat)
        {
            if (TryGetPixelFormat(pixelFormat, out ImagePixelFormatEnum imagePixelFormat))
                return imagePixelFormat;

            string pixelFormatString = pixelFormat.ToString();
            throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, "Unsupported pixel format")
                .AddData(pixelFormatString, nameof(pixelFormatString))
                .AddData(pixelFormat, nameof(pixelFormat));
        }

        public static bool TryGetPixelFormat(PixelFormatEnums pixelFormat, out ImagePixelFormatEnum result)
        {
            // The SDK enum is matched by its ToString name, not by its numeric value, so a member
            // is recognised exactly when that name appears in MapPixelFormat.
            if (MapPixelFormat(pixelFormat.ToString()) is { } imagePixelFormat)
            {
                result = imagePixelFormat;
                return true;
            }

            // On failure result is the enum's default value and must not be used.
            result = default;
            return false;
        }

        /// <summary>
        /// Returns null for any name not listed. Packed formats accept two spellings, so both
        /// "Mono12Packed" and "Mono12p" give Grayscale12Packed. The short "p" spellings are plain
        /// strings, not nameof, so the compiler does not check them against PixelFormatEnums.
        /// </summary>
        private static ImagePixelFormatEnum? MapPixelFormat(string pixelFormatString) => pixelFormatString switch
        {
            // Monochrome
            nameof(PixelFormatEnums.Mono8) => ImagePixelFormatEnum.Grayscale,
            nameof(PixelFormatEnums.Mono10) => ImagePixelFormatEnum.Grayscale10,
            nameof(PixelFormatEnums.Mono12) => ImagePixelFormatEnum.Grayscale12,
            nameof(PixelFormatEnums.Mono16) => ImagePixelFormatEnum.Grayscale16,
            nameof(PixelFormatEnums.Mono10Packed) or "Mono10p" => ImagePixelFormatEnum.Grayscale10Packed,
            nameof(PixelFormatEnums.Mono12Packed) or "Mono12p" => ImagePixelFormatEnum.Grayscale12Packed,

            // Color
            nameof(PixelFormatEnums.RGB8Packed) => ImagePixelFormatEnum.Rgb8Packed,

            // Raw Bayer
            nameof(PixelFormatEnums.BayerGR8) => ImagePixelFormatEnum.BayerGR8,
            nameof(PixelFormatEnums.BayerRG8) => ImagePixelFormatEnum.BayerRG8,
            nameof(PixelFormatEnums.BayerGB8) => ImagePixelFormatEnum.BayerGB8,
            nameof(PixelFormatEnums.BayerBG8) => ImagePixelFormatEnum.BayerBG8,
            nameof(PixelFormatEnums.BayerGR10) => ImagePixelFormatEnum.BayerGR10,
            nameof(PixelFormatEnums.BayerRG10) => ImagePixelFormatEnum.BayerRG10,
            nameof(PixelFormatEnums.BayerGB10) => ImagePixelFormatEnum.BayerGB10,
            nameof(PixelFormatEnums.BayerBG10) => ImagePixelFormatEnum.BayerBG10,
            nameof(PixelFormatEnums.BayerGR10Packed) or "BayerGR10p" => ImagePixelFormatEnum.BayerGR10Packed,
            nameof(PixelFormatEnums.BayerRG10Packed) or "BayerRG10p" => ImagePixelFormatEnum.BayerRG10Packed,
            nameof(PixelFormatEnums.BayerGB10Packed) or "BayerGB10p" => ImagePixelFormatEnum.BayerGB10Packed,
            nameof(PixelFormatEnums.BayerBG10Packed) or "BayerBG10p" => ImagePixelFormatEnum.BayerBG10Packed,
            nameof(PixelFormatEnums.BayerGR12) => ImagePixelFormatEnum.BayerGR12,
            nameof(PixelFormatEnums.BayerRG12) => ImagePixelFormatEnum.BayerRG12,
            nameof(PixelFormatEnums.BayerGB12) => ImagePixelFormatEnum.BayerGB12,
            nameof(PixelFormatEnums.BayerBG12) => ImagePixelFormatEnum.BayerBG12,
            nameof(PixelFormatEnums.BayerGR12Packed) or "BayerGR12p" => ImagePixelFormatEnum.BayerGR12Packed,
            nameof(PixelFormatEnums.BayerRG12Packed) or "BayerRG12p" => ImagePixelFormatEnum.BayerRG12Packed,
            nameof(PixelFormatEnums.BayerGB12Packed) or "BayerGB12p" => ImagePixelFormatEnum.BayerGB12Packed,
            nameof(PixelFormatEnums.BayerBG12Packed) or "BayerBG12p" => ImagePixelFormatEnum.BayerBG12Packed,
            nameof(PixelFormatEnums.BayerGR16) => ImagePixelFormatEnum.BayerGR16,
            nameof(PixelFormatEnums.BayerRG16) => ImagePixelFormatEnum.BayerRG16,
            nameof(PixelFormatEnums.BayerGB16) => ImagePixelFormatEnum.BayerGB16,
            nameof(PixelFormatEnums.BayerBG16) => ImagePixelFormatEnum.BayerBG16,

            _ => null
        };

        /// <summary>
        /// Converts ImagePixelFormatEnum to Spinnaker's PixelFormatEnums.
        /// </summary>
        public static PixelFormatEnums ToSpinnakerPixelFormat(ImagePixelFormatEnum pixelFormat)
        {
            // This is the inverse of MapPixelFormat, except that each packed format maps back only
            // to the long ...Packed member. A camera reporting "BayerRG12p" therefore round-trips
            // to PixelFormatEnums.BayerRG12Packed. Any program format not listed, such as one
            // added to ImagePixelFormatEnum later, throws ArgumentOutOfRangeException.
            return pixelFormat switch
            {
                // Monochrome
                ImagePixelFormatEnum.Grayscale => PixelFormatEnums.Mono8,
                ImagePixelFormatEnum.Grayscale10 => PixelFormatEnums.Mono10,
                ImagePixelFormatEnum.Grayscale12 => PixelFormatEnums.Mono12,
                ImagePixelFormatEnum.Grayscale16 => PixelFormatEnums.Mono16,
                ImagePixelFormatEnum.Grayscale10Packed => PixelFormatEnums.Mono10Packed,
                ImagePixelFormatEnum.Grayscale12Packed => PixelFormatEnums.Mono12Packed,

                // Color
                ImagePixelFormatEnum.Rgb8Packed => PixelFormatEnums.RGB8Packed,

                // Raw Bayer
                ImagePixelFormatEnum.BayerGR8 => PixelFormatEnums.BayerGR8,
                ImagePixelFormatEnum.BayerRG8 => PixelFormatEnums.BayerRG8,
                ImagePixelFormatEnum.BayerGB8 => PixelFormatEnums.BayerGB8,
                ImagePixelFormatEnum.BayerBG8 => PixelFormatEnums.BayerBG8,
                ImagePixelFormatEnum.BayerGR10 => PixelFormatEnums.BayerGR10,
                ImagePixelFormatEnum.BayerRG10 => PixelFormatEnums.BayerRG10,
                ImagePixelFormatEnum.BayerGB10 => PixelFormatEnums.BayerGB10,
                ImagePixelFormatEnum.BayerBG10 => PixelFormatEnums.BayerBG10,
                ImagePixelFormatEnum.BayerGR10Packed => PixelFormatEnums.BayerGR10Packed,
                ImagePixelFormatEnum.BayerRG10Packed => PixelFormatEnums.BayerRG10Packed,
                ImagePixelFormatEnum.BayerGB10Packed => PixelFormatEnums.BayerGB10Packed,
                ImagePixelFormatEnum.BayerBG10Packed => PixelFormatEnums.BayerBG10Packed,
                ImagePixelFormatEnum.BayerGR12 => PixelFormatEnums.BayerGR12,
                ImagePixelFormatEnum.BayerRG12 => PixelFormatEnums.BayerRG12,
                ImagePixelFormatEnum.BayerGB12 => PixelFormatEnums.BayerGB12,
                ImagePixelFormatEnum.BayerBG12 => PixelFormatEnums.BayerBG12,
                ImagePixelFormatEnum.BayerGR12Packed => PixelFormatEnums.BayerGR12Packed,
                ImagePixelFormatEnum.BayerRG12Packed => PixelFormatEnums.BayerRG12Packed,
                ImagePixelFormatEnum.BayerGB12Packed => PixelFormatEnums.BayerGB12Packed,
                ImagePixelFormatEnum.BayerBG12Packed => PixelFormatEnums.BayerBG12Packed,
                ImagePixelFormatEnum.BayerGR16 => PixelFormatEnums.BayerGR16,
                ImagePixelFormatEnum.BayerRG16 => PixelFormatEnums.BayerRG16,
                ImagePixelFormatEnum.BayerGB16 => PixelFormatEnums.BayerGB16,
                ImagePixelFormatEnum.BayerBG16 => PixelFormatEnums.BayerBG16,

                _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat,
                    $"Pixel format {pixelFormat} is not supported by Spinnaker cameras")
            };
        }
    }
}
