using System.Diagnostics.CodeAnalysis;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;

namespace MelraLin.Video.Spinnaker;

// Utility class for pixel format conversions and Spinnaker operations
public static class SpinnakerPixelFormatUtils
{
	/// <summary>
	/// Get the size in bytes of a single pixel for the given Spinnaker pixel format
	/// </summary>
	public static ulong GetBytesPerPixel(PixelFormatEnums pixelFormat) => pixelFormat switch
	{
		// 1 byte per pixel
		PixelFormatEnums.Mono8 or PixelFormatEnums.BayerRG8 or PixelFormatEnums.BayerGR8
			or PixelFormatEnums.BayerGB8 or PixelFormatEnums.BayerBG8 => 1,

		// 2 bytes per pixel
		PixelFormatEnums.Mono10 or PixelFormatEnums.Mono10p or PixelFormatEnums.Mono12 or
		PixelFormatEnums.Mono12p or PixelFormatEnums.Mono16 or PixelFormatEnums.BayerRG10 or
		PixelFormatEnums.BayerRG12 or PixelFormatEnums.BayerGR10 or PixelFormatEnums.BayerGR12 or
		PixelFormatEnums.BayerGB10 or PixelFormatEnums.BayerGB12 or PixelFormatEnums.BayerBG10 or
		PixelFormatEnums.BayerBG12 or PixelFormatEnums.Mono10Packed or PixelFormatEnums.Mono12Packed or
		PixelFormatEnums.BayerRG10Packed or PixelFormatEnums.BayerRG12Packed or PixelFormatEnums.BayerGR10Packed or
		PixelFormatEnums.BayerGR12Packed or PixelFormatEnums.BayerGB10Packed or PixelFormatEnums.BayerGB12Packed or
		PixelFormatEnums.BayerBG10Packed or PixelFormatEnums.BayerBG12Packed or
		PixelFormatEnums.BayerRG10p or PixelFormatEnums.BayerRG12p or PixelFormatEnums.BayerGR10p or
		PixelFormatEnums.BayerGR12p or PixelFormatEnums.BayerGB10p or PixelFormatEnums.BayerGB12p or
		PixelFormatEnums.BayerBG10p or PixelFormatEnums.BayerBG12p or
		PixelFormatEnums.BayerRG16 or PixelFormatEnums.BayerGR16 or PixelFormatEnums.BayerGB16 or
		PixelFormatEnums.BayerBG16 or (PixelFormatEnums)231 => 2,

		// 3 bytes per pixel
		PixelFormatEnums.BGR8 or PixelFormatEnums.RGB8 => 3,

		// 4 bytes per pixel
		PixelFormatEnums.BGRa8 or PixelFormatEnums.RGBa8 => 4,

		// Default fallback
		_ => 4
	};

	/// <summary>
	/// Both conversions delegate to SpinnakerNativeImage so that this class and the image decoder
	/// share one mapping.
	/// </summary>
	public static ImagePixelFormatEnum GetNativePixelFormat(PixelFormatEnums spinnakerFormat)
	{
		return SpinnakerNativeImage.GetPixelFormat(spinnakerFormat);
	}

	// Get the spinnaker format enum from native format
	public static PixelFormatEnums GetSpinnakerPixelFormat(ImagePixelFormatEnum nativeFormat)
	{
		return SpinnakerNativeImage.ToSpinnakerPixelFormat(nativeFormat);
	}

	/// <summary>
	/// Configure camera to use optimal pixel format for decoding.
	/// Respects user-selected supported formats, only switches from unsupported formats.
	/// </summary>
	public static void ConfigureOptimalFormat(IManagedCamera camera)
	{
		ArgumentNullException.ThrowIfNull(camera);

		// A missing PixelFormat node gives null here and skips the early return, so the Bayer8 and
		// Mono8 search below runs.
		var currentFormat = camera.PixelFormat?.Value.String;

		// If camera is already configured to a supported format, keep user's choice
		if (currentFormat != null && IsSupportedBayerOrMono(currentFormat))
		{
			Log.Video.Trace($"Camera already configured to supported format: {currentFormat}, keeping user selection");

			return;
		}

		// Handle Grasshopper camera-specific workaround
		if (IsGrasshopperCamera(camera))
			ApplyGrasshopperWorkaround(camera);

		// Try Bayer8 first, then Mono8 - only change from unsupported formats
		if (TryConfigurePixelFormat(camera, IsBayer8))
		{
			Log.Video.Trace("Configured camera to Bayer8 pixel format");

			return;
		}

		if (TryConfigurePixelFormat(camera, IsMono8))
		{
			Log.Video.Trace("Configured camera to Mono8 pixel format");

			return;
		}

		throw new NotSupportedException("Camera does not support Bayer8 or Mono8 pixel format");
	}

	/// <summary>
	/// Check if camera is currently using the specified pixel format type
	/// </summary>
	public static bool IsCurrentFormat(IManagedCamera camera, Func<string, bool> formatFilter)
	{
		ArgumentNullException.ThrowIfNull(camera);
		ArgumentNullException.ThrowIfNull(formatFilter);

		// Unlike ConfigureOptimalFormat, this method does not allow for a missing PixelFormat
		// node.
		return formatFilter(camera.PixelFormat.Value.String);
	}

	/// <summary>
	/// Get available pixel formats matching the specified filter
	/// </summary>
	public static EnumEntry[] GetAvailableFormats(IManagedCamera camera, Func<string, bool> formatFilter)
	{
		ArgumentNullException.ThrowIfNull(camera);
		ArgumentNullException.ThrowIfNull(formatFilter);

		return [.. camera.PixelFormat.Entries
			.Where(entry => entry.IsAvailable && formatFilter(entry.Symbolic))];
	}

	private static bool IsGrasshopperCamera(IManagedCamera camera)
	{
		return camera.DeviceModelName.Value.Contains("Grasshopper");
	}

	private static void ApplyGrasshopperWorkaround(IManagedCamera camera)
	{
		if (camera.PixelFormat?.IsWritable != true)
			throw new VideoExceptionSpinnaker("Pixel format is not writable for Grasshopper workaround");

		// This is a specific workaround for the Grasshopper camera:
		// It fails to decode the image unless the pixel format is switched to something and
		// then back to Bayer8 once the camera is initialized.
		var nonNullAvailableFormat = camera.PixelFormat.Entries.First(v => v.IsAvailable);
		camera.PixelFormat.Value = nonNullAvailableFormat.Value;

		Log.Video.Debug("Applied Grasshopper camera pixel format workaround");
	}

	private static bool TryConfigurePixelFormat(IManagedCamera camera, Func<string, bool> formatFilter)
	{
		if (!TryFindPixelFormat(camera, formatFilter, out var pixelFormatEntry))
			return false;

		// The write is skipped when the current format already passes the filter, even if it is a
		// different entry from the one found.
		if (IsCurrentFormat(camera, formatFilter))
			return true;

		if (camera.PixelFormat?.IsWritable != true)
			throw new VideoExceptionSpinnaker("Pixel format is not writable");

		camera.PixelFormat.Value = pixelFormatEntry.Value;

		return true;
	}

	private static bool TryFindPixelFormat(IManagedCamera camera, Func<string, bool> filter, [NotNullWhen(true)] out EnumEntry? pixelFormatEntry)
	{
		pixelFormatEntry = camera.PixelFormat.Entries
			.FirstOrDefault(v => v.IsAvailable && filter(v.Symbolic!));

		return pixelFormatEntry != null;
	}

	private static bool IsBayer8(string formatName)
	{
		// These are substring tests, so any name containing the digit 8 matches; for example
		// "BayerRG8" passes IsBayer8.
		return formatName.Contains("Bayer") && formatName.Contains('8');
	}

	private static bool IsMono8(string formatName)
	{
		return formatName.Contains("Mono") && formatName.Contains('8');
	}

	private static bool IsSupportedBayerOrMono(string formatName)
	{
		return formatName.Contains("Bayer") || formatName.Contains("Mono");
	}
}
