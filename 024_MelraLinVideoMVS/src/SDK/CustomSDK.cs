/*
 * Declares the managed mirrors of the camera SDK's frame-output structures and the P/Invoke entry
 * points in MvCameraControl.dll that fill and release them. MV_CC_GetImageBuffer writes a buffer
 * address and a frame-information block into an MV_FRAME_OUT, and that struct, or a pointer to it,
 * is then passed to MV_CC_FreeImageBuffer. Both structs use the default sequential layout, so
 * field order and types must match the native definitions for marshaling to put each value in the
 * right place.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace MelraLin.Video.MVS.SDK;

public sealed class CustomSDK
{
	/// <summary>
	/// The info block is embedded inline rather than referenced. The reserved words keep the
	/// managed size equal to the native struct that the SDK writes into.
	/// </summary>
	public struct MV_FRAME_OUT
	{
		public nint pBufAddr;
		public MV_FRAME_OUT_INFO_EX stFrameInfo;
		public uint nReserved1;
		public uint nReserved2;
		public uint nReserved3;
		public uint nReserved4;
		public uint nReserved5;
		public uint nReserved6;
		public uint nReserved7;
		public uint nReserved8;
		public uint nReserved9;
		public uint nReserved10;
		public uint nReserved11;
		public uint nReserved12;
		public uint nReserved13;
		public uint nReserved14;
		public uint nReserved15;
		public uint nReserved16;
	}

	public struct MV_FRAME_OUT_INFO_EX
	{
		/// <summary>
		/// Explicit layout puts the pointer and a long at offset 0, so this field is 8 bytes wide
		/// even in a 32-bit process where nint is 4 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct UNPARSED_CHUNK_LIST
		{
			[FieldOffset(0)]
			public nint pUnparsedChunkContent;

			[FieldOffset(0)]
			public long nAligning;
		}

		public ushort nWidth;

		public ushort nHeight;

		public MvCamCtrl.NET.MyCamera.MvGvspPixelType enPixelType;

		public uint nFrameNum;

		public uint nDevTimeStampHigh;

		public uint nDevTimeStampLow;

		public uint nReserved0;

		public long nHostTimeStamp;

		public uint nFrameLen;

		public uint nSecondCount;

		public uint nCycleCount;

		public uint nCycleOffset;

		public float fGain;

		public float fExposureTime;

		public uint nAverageBrightness;

		public uint nRed;

		public uint nGreen;

		public uint nBlue;

		public uint nFrameCounter;

		public uint nTriggerIndex;

		public uint nInput;

		public uint nOutput;

		public ushort nOffsetX;

		public ushort nOffsetY;

		public ushort nChunkWidth;

		public ushort nChunkHeight;

		public uint nLostPacket;

		public uint nUnparsedChunkNum;

		public UNPARSED_CHUNK_LIST UnparsedChunkList;

		public uint nReserved1;

		public uint nReserved2;

		public uint nReserved3;

		public uint nReserved4;

		public uint nReserved5;

		public uint nReserved6;

		public uint nReserved7;

		public uint nReserved8;

		public uint nReserved9;

		public uint nReserved10;

		public uint nReserved11;

		public uint nReserved12;

		public uint nReserved13;

		public uint nReserved14;

		public uint nReserved15;

		public uint nReserved16;

		public uint nReserved17;

		public uint nReserved18;

		public uint nReserved19;

		public uint nReserved20;

		public uint nReserved21;

		public uint nReserved22;

		public uint nReserved23;

		public uint nReserved24;

		public uint nReserved25;

		public uint nReserved26;

		public uint nReserved27;

		public uint nReserved28;

		public uint nReserved29;

		public uint nReserved30;

		public uint nReserved31;

		public uint nReserved32;

		public uint nReserved33;

		public uint nReserved34;

		public uint nReserved35;

		public uint nReserved36;
	}

	/// <summary>
	/// Returns the SDK status as an int. pFrame is passed by ref so the native side writes the
	/// buffer address and frame info into the caller's struct.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("MvCameraControl.dll", EntryPoint = "MV_CC_GetImageBuffer")]
	public static extern int MV_CC_GetImageBuffer(nint handle, ref MV_FRAME_OUT pFrame, int nMsec);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("MvCameraControl.dll", EntryPoint = "MV_CC_FreeImageBuffer")]
	public static extern int MV_CC_FreeImageBuffer(nint handle, ref MV_FRAME_OUT pFrame);

	/// <summary>
	/// Binds to the same native entry point as the ref overload, for callers that already hold an
	/// unmanaged pointer. It needs an unsafe context.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("MvCameraControl.dll", EntryPoint = "MV_CC_FreeImageBuffer")]
	public unsafe static extern int MV_CC_FreeImageBuffer(nint handle, void** pFrame);
}
