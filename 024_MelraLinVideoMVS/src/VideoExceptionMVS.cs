/*
 * Turns nonzero camera SDK return codes into exceptions. ThrowIfError treats 0 as success and
 * throws for every other value. The constructor classifies the code for the base VideoException,
 * builds the message text, and keeps the raw code both as ErrorCode and in the exception data
 * together with the method name. Callers can also test a raw code for a USB transfer failure
 * without constructing an exception.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.MVS;

/// <summary>
/// Exception for errors which occur when interacting with Hikvision MVS API
/// </summary>
public sealed class VideoExceptionMVS : VideoException
{
	public VideoExceptionMVS(Int32 nRet, string method)
		: base(ClassifyErrorType(nRet), ParseErrorCode(nRet))
	{
		ErrorCode = nRet;
		// These data entries let logs show the raw code and the SDK method that returned it.
		this.AddData(nRet, nameof(nRet));
		this.AddData(method, nameof(method));
	}

	/// <summary>
	/// Raw SDK error code (nRet)
	/// </summary>
	public int ErrorCode { get; }

	/// <summary>
	/// True when the SDK error code reports a USB read, write or device failure.
	/// </summary>
	public bool IsUsbTransferFailure => IsUsbTransferFailureCode(ErrorCode);

	/// <summary>
	/// Shared with IsUsbTransferFailure so callers holding only a raw code apply the same
	/// three-code test.
	/// </summary>
	internal static bool IsUsbTransferFailureCode(int nRet)
	{
		return nRet is
			unchecked((int)0x80000300) or // MV_E_USB_READ
			unchecked((int)0x80000301) or // MV_E_USB_WRITE
			unchecked((int)0x80000302);   // MV_E_USB_DEVICE
	}

	static VideoErrorEnum ClassifyErrorType(Int32 nRet)
	{
		// Only three codes count as a lost connection; every other code, including USB transfer
		// failures, maps to Unknown.
		return nRet switch
		{
			unchecked((Int32)0x80000204) => VideoErrorEnum.LostConnection, // MV_E_BUSY - device busy or network disconnected
			unchecked((Int32)0x80000206) => VideoErrorEnum.LostConnection, // MV_E_NETER - network error
			unchecked((Int32)0x80000221) => VideoErrorEnum.LostConnection, // MV_E_IP_CONFLICT - device IP conflict
			_ => VideoErrorEnum.Unknown
		};
	}

	[DebuggerStepThrough]
	public static void ThrowIfError(Int32 nRet, string methodName)
	{
		// Positive return values are errors too; only exactly 0 passes.
		if (nRet != 0)
		{
			throw new VideoExceptionMVS(nRet, methodName);
		}
	}

	/// <summary>
	/// Convert error code to string
	/// </summary>
	static string ParseErrorCode(Int32 nRet)
	{
		// Negative codes print as their 32-bit hex pattern, so the inaccessible-node code gives
		// "Error = 80000106 Node accessing condition error". A code with no case below keeps only
		// the hex part.
		var sinrv = $"Error = {nRet:X}";

		switch (nRet)
		{
			case unchecked((Int32)0x80000000):
				sinrv += " Error or invalid handle";
				break;
			case unchecked((Int32)0x80000001):
				sinrv += " Not supported function";
				break;
			case unchecked((Int32)0x80000002):
				sinrv += " Cache is full";
				break;
			case unchecked((Int32)0x80000003):
				sinrv += " Function calling order error";
				break;
			case unchecked((Int32)0x80000004):
				sinrv += " Incorrect parameter";
				break;
			case unchecked((Int32)0x80000006):
				sinrv += " Applying resource failed";
				break;
			case unchecked((Int32)0x80000007):
				sinrv += " No data";
				break;
			case unchecked((Int32)0x80000008):
				sinrv += " Precondition error, or running environment changed";
				break;
			case unchecked((Int32)0x80000009):
				sinrv += " Version mismatches";
				break;
			case unchecked((Int32)0x8000000A):
				sinrv += " Insufficient memory";
				break;
			case unchecked((Int32)0x800000FF):
				sinrv += " Unknown error";
				break;
			case unchecked((Int32)0x80000100):
				sinrv += " General error";
				break;
			case unchecked((Int32)0x80000102):
				sinrv += " The value is out of range";
				break;
			case unchecked((Int32)0x80000106):
				sinrv += " Node accessing condition error";
				break;
			case unchecked((Int32)0x80000203):
				sinrv += " No permission";
				break;
			case unchecked((Int32)0x80000204):
				sinrv += " Device is busy, or network disconnected";
				break;
			case unchecked((Int32)0x80000206):
				sinrv += " Network error";
				break;
			case unchecked((Int32)0x80000221):
				sinrv += " Device IP conflict";
				break;
		}

		return sinrv;
	}

}
