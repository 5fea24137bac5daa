/*
 * Declares managed signatures for native functions named from S through Z, plus a text message
 * type in a decoded form and a raw interop form. Each delegate uses the Cdecl convention. Except
 * for the two supported-channels queries, each one takes an opaque nuint handle as its first
 * argument. Text crosses as a ref byte, the address of a buffer's first byte, together with an int
 * length; booleans cross as single bytes; values coming back from native code are written through
 * ref parameters. TextMessage holds decoded text, while NativeTextMessage carries a fixed 255-byte
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Golf;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf;

public partial class SportIntfManager
{
    /// <summary>
    /// Each delegate must agree with the native export's calling convention. Cdecl has the caller
    /// pop the arguments, and a mismatch unbalances the stack on every call made through the
    /// pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetPrcFileLocationDelegate(nuint handle, ref byte fileLocation, int size);

			/// <summary>
			/// MarshalAs I1 passes the bool as one byte, 0 or 1, instead of the default four-byte
			/// Win32 BOOL, so the native parameter must be a one-byte type.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetReprocessDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool reprocess);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetShouldDownloadSampleFtpDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool shouldDownloadSampleFtp);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetShouldPowerOffOnCloseDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool shouldPowerOffOnClose);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetSingleShotModeDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool singleShotMode);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetStreamingCameraDynamicBrightnessDelegate(nuint handle, int dynamicBrightness);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetTargetArmedDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool targetArmed);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetTargetPowerSaveModeDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] bool targetPowerSaveMode);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetTargetTiltDelegate(nuint handle, float targetTilt);

			/// <summary>
			/// NetworkConfig is passed by value here, so native code receives a copy it cannot
			/// write back. The getter Wlan0NetworkConfigDelegate takes it by ref so native code can
			/// fill it in.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SetWlan0NetworkConfigDelegate(nuint handle, NetworkConfig networkConfig);

			/// <summary>
			/// The I1 return attribute reads only one byte of the native result as the bool, with
			/// any nonzero value meaning true.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ShouldDownloadSampleFtpDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ShouldPowerOffOnCloseDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool SingleShotModeDelegate(nuint handle);

			/// <summary>
			/// The sport type comes back as a raw byte; no enum conversion happens at this
			/// boundary.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate byte SportTypeDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StartCameraDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StartImageProcessorDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StartListenerDiscoveryDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StopCameraDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StopImageProcessorDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void StopListenerDiscoveryDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool StreamingCameraRunningDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool StreamingCameraSupportsDynamicBrightnessDelegate(nuint handle);

			/// <summary>
			/// Neither supported-channels delegate takes a handle. channels is a ref to the first
			/// element of a uint buffer, size is passed with it, and count is a ref int that native
			/// code can write back.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SupportedChannelsWlan0AccessPointHost2_4GHzDelegate(ref uint channels, int size, ref int count);

			/// <summary>
			/// The two 5 GHz flags are by-value inputs, unlike the channel buffer and count, which
			/// are passed by reference.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void SupportedChannelsWlan0AccessPointHost5GHzDelegate([MarshalAs(UnmanagedType.I1)] bool wlan0Support5GHzChannels, [MarshalAs(UnmanagedType.I1)] bool wlan0Support5GHzChannelsExtendedRange, ref uint channels, int size, ref int count);

			/// <summary>
			/// Returns a bool and also fills seven ref bools, one per not-supported condition. Each
			/// is marshalled as a single byte in both directions, so the caller reads the flags
			/// after the call to see which conditions the native side reported.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool SupportsFusionUpgradeDelegate(nuint handle, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedMustStillSync, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedAlreadySupported, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedSensorModel, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedSensorOsVersion, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedFirmwarePackageNotSet, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedFirmwareUpdateNotAvailable, [MarshalAs(UnmanagedType.I1)] ref bool notSupportedFirmwareFilenameNotExist);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool SupportsImageProcessorDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool SupportsSensorActivationDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool TargetArmedDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool TargetPowerSaveModeDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate float TargetTiltDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void TestCallbacksDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate float TiltDelegate(nuint handle);

			/// <summary>
			/// The filename is handed over as the address of its first byte, with size giving the
			/// byte count native code may read.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void UploadSampleFileDelegate(nuint handle, ref byte filename, int size);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void Wlan0NetworkConfigDelegate(nuint handle, ref NetworkConfig networkConfig);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0Support5GHzChannelsDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0Support5GHzChannelsExtendedRangeDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0Supports5GHzDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0SupportsWifiScanningDelegate(nuint handle);

			/// <summary>
			/// Scan results are read by index. Wlan0WifiScanResultsCountDelegate gives the count,
			/// and each per-field getter writes its value through the ref parameter and returns a
			/// bool alongside it.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0WifiScanResultsChannelDelegate(nuint handle, int index, ref int channel);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate int Wlan0WifiScanResultsCountDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0WifiScanResultsFrequencyDelegate(nuint handle, int index, ref int frequency);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0WifiScanResultsSignalDelegate(nuint handle, int index, ref float signal);

			/// <summary>
			/// The SSID is written into the caller's byte buffer starting at ssid, with size giving
			/// the buffer length.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool Wlan0WifiScanResultsSsidDelegate(nuint handle, int index, ref byte ssid, int size);

			/// <summary>
			/// Two filenames each travel as a ref byte with their own length, and processorID is a
			/// byte passed by value.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void WriteFirmwareDelegate(nuint handle, byte processorID, ref byte filenameA, int sizeOfFilenameA, ref byte filenameB, int sizeOfFilenameB);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void WriteSensorActivationDelegate(nuint handle, ref byte sensorActivationString, int sensorActivationSize);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void ZipFunc_AddFileDelegate(nuint handle, ref byte filename, int size);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			internal delegate void ZipFunc_ClearFileListDelegate(nuint handle);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ZipFunc_CreateZipFileDelegate(nuint handle, ref byte filename, int size);

			/// <summary>
			/// Filename and password each cross as a ref byte with a separate length. None of these
			/// signatures uses string marshalling, so any encoding and terminator are decided by
			/// whoever fills the buffers.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ZipFunc_CreateZipFileWithPasswordDelegate(nuint handle, ref byte filename, int sizeOfFilename, ref byte password, int sizeOfPassword);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ZipFunc_ExtractZipFileDelegate(nuint handle, ref byte filename, int sizeOfFilename, ref byte extractionLocation, int sizeOfExtractLocation);

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.I1)]
			internal delegate bool ZipFunc_ExtractZipFileWithPasswordDelegate(nuint handle, ref byte filename, int sizeOfFilename, ref byte extractionLocation, int sizeOfExtractLocation, ref byte password, int sizeOfPassword);
}

/// <summary>
/// Decoded form of a text message: a source byte plus the text as a string. Equality is by value,
/// so both the byte and the string contents must match, with strings compared ordinally.
/// </summary>
public struct TextMessage : IEquatable<TextMessage>
{
    public byte Source;

    public string Msg;

    /// <summary>
    /// Prints in record style, for example TextMessage { Source = 3, Msg = hi }. A null Msg appends
    /// nothing after "Msg = ".
    /// </summary>
    public override readonly string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("TextMessage");
        stringBuilder.Append(" { ");
        // PrintMembers always returns true, so the space before the closing brace is always
        // appended.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private readonly bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Source = ");
        builder.Append(Source.ToString());
        builder.Append(", Msg = ");
        builder.Append((object)Msg);
        return true;
    }

    public static bool operator !=(TextMessage left, TextMessage right)
    {
        return !(left == right);
    }

    public static bool operator ==(TextMessage left, TextMessage right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Combines the two hashes as the Source hash times -1521134295 plus the Msg hash. A byte
    /// hashes to its own value and a null string to 0, so Source 2 with a null Msg gives
    /// -3042268590, which wraps to 1252698706 in the default unchecked context. String hashes can
    /// differ between processes, so the result is only meaningful within one run.
    /// </summary>
    public override readonly int GetHashCode()
    {
        return System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(Source) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Msg);
    }

    public override readonly bool Equals(object obj)
    {
        // Anything that is not a TextMessage, including null, compares unequal.
        return obj is TextMessage && Equals((TextMessage)obj);
    }

    public readonly bool Equals(TextMessage other)
    {
        return System.Collections.Generic.EqualityComparer<byte>.Default.Equals(Source, other.Source) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(Msg, other.Msg);
    }
}

/// <summary>
/// Interop layout of a text message: a source byte followed by a fixed 255-byte inline buffer.
/// </summary>
internal struct NativeTextMessage : IEquatable<NativeTextMessage>
{
    public byte Source;

    /// <summary>
    /// ByValArray with SizeConst 255 marshals Msg as exactly 255 bytes inside the struct rather
    /// than as a pointer.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
    public byte[] Msg;

    public override readonly string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("NativeTextMessage");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    private readonly bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Source = ");
        builder.Append(Source.ToString());
        builder.Append(", Msg = ");
        // Msg is appended as an object, so the output shows the array type name, System.Byte[],
        // rather than its bytes.
        builder.Append((object)Msg);
        return true;
    }

    public static bool operator !=(NativeTextMessage left, NativeTextMessage right)
    {
        return !(left == right);
    }

    public static bool operator ==(NativeTextMessage left, NativeTextMessage right)
    {
        return left.Equals(right);
    }

    public override readonly int GetHashCode()
    {
        // EqualityComparer<byte[]>.Default hashes the array by reference, so equal byte contents
        // in different arrays usually give different hash codes.
        return System.Collections.Generic.EqualityComparer<byte>.Default.GetHashCode(Source) * -1521134295 + System.Collections.Generic.EqualityComparer<byte[]>.Default.GetHashCode(Msg);
    }

    public override readonly bool Equals(object obj)
    {
        return obj is NativeTextMessage && Equals((NativeTextMessage)obj);
    }

    /// <summary>
    /// Arrays are compared by reference, so two messages with identical bytes held in different
    /// arrays are unequal; only the same array instance, or two null arrays, match.
    /// </summary>
    public readonly bool Equals(NativeTextMessage other)
    {
        return System.Collections.Generic.EqualityComparer<byte>.Default.Equals(Source, other.Source) && System.Collections.Generic.EqualityComparer<byte[]>.Default.Equals(Msg, other.Msg);
    }
}
