/*
 * Declares the native functions of the uEye camera API as members of one interface, so callers
 * work through an instance of IuEye instead of static extern methods. Every member carries the
 * ApiFactory's own DllImport attribute (the using alias replaces the
 * System.Runtime.InteropServices one) with the Cdecl calling convention. Most members take a
 * CameraHandle first, and all return int except is_CameraStatus, which returns uint. A large group
 * shares one shape: a uint command, an untyped pointer and the byte size of the block it points
 * to, so one export serves many operations selected by the command value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using static Vanara.PInvoke.Kernel32;
using MotionCatalyst.Logging;
using Vanara.InteropServices;
using Vanara.PInvoke;
using Microsoft.Win32.SafeHandles;
using MelraLin.Win32.ApiFactory;
using MelraLin.Win32.ApiFactory.ValueTypes;
using DllImportAttribute = MelraLin.Win32.ApiFactory.DllImportAttribute;

namespace MelraLin.Video.IDS.Interop;

/// <summary>
/// Two library files are named, ueye_api.dll under Dll32 and ueye_api_64.dll under Dll64, but each
/// function is declared once. Both files are therefore called with the same signatures, and
/// pointer-width differences must be carried by the pointer, SafeHandle and HWND parameter types
/// rather than by separate declarations.
/// </summary>
[Dll32("ueye_api.dll")]
[Dll64("ueye_api_64.dll")]
public interface IuEye
{
    /// <summary>
    /// pParam points to a caller-owned block of nSizeOfParam bytes whose layout depends on
    /// nCommand. The size is passed so the native side can check the block against the structure
    /// the command expects, so it should come from the real structure size and not a guessed
    /// constant.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_CaptureStatus(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetSaturation(CameraHandle hCam, int ChromU, int ChromV);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_PrepareStealVideo(CameraHandle hCam, int Mode, uint StealColorMode);

    /// <summary>
    /// Takes no camera handle, so it can be called before any camera has been opened.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetNumberOfDevices();

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_StopLiveVideo(CameraHandle hCam, int Wait);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_FreezeVideo(CameraHandle hCam, int Wait);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_CaptureVideo(CameraHandle hCam, int Wait);

    /// <summary>
    /// The result comes back through the int pointer rather than the return value, which stays free
    /// for the call's status. The caller passes the address of a local or pinned int.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_IsVideoFinish(CameraHandle hCam, int* pValue);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_HasVideoStarted(CameraHandle hCam, int* pbo);

    /// <summary>
    /// Writes a buffer address into *ppcImgMem and an integer id into *pid. The later calls that
    /// take a buffer pointer together with an int id, such as is_SetImageMem, is_InquireImageMem
    /// and is_CopyImageMem, expect such a pair, so the two values must be kept together.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_AllocImageMem(CameraHandle hCam, int width, int height, int bitspixel, sbyte** ppcImgMem, int* pid);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetImageMem(CameraHandle hCam, sbyte* pcMem, int id);

    /// <summary>
    /// The buffer is taken as a SafeHandle here, while is_AllocImageMem hands it back as a raw
    /// sbyte*. The caller has to wrap that address in a SafeHandle before freeing, keeping the id
    /// from the same allocation.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_FreeImageMem(CameraHandle hCam, SafeHandle pcMem, int id);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetImageMem(CameraHandle hCam, void** pMem);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetActiveImageMem(CameraHandle hCam, sbyte** ppcMem, int* pnID);

    /// <summary>
    /// Each of the four int pointers receives one value for the buffer identified by pcMem and nID.
    /// All of them must point at writable ints.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_InquireImageMem(CameraHandle hCam, sbyte* pcMem, int nID, int* pnX, int* pnY, int* pnBits, int* pnPitch);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetImageMemPitch(CameraHandle hCam, int* pPitch);

    /// <summary>
    /// Registers memory the caller already owns, passed as a SafeHandle, and writes the id assigned
    /// to it into *pid. Unlike is_AllocImageMem, the memory is not allocated by this call.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetAllocatedImageMem(CameraHandle hCam, int width, int height, int bitspixel, SafeHandle pcImgMem, int* pid);

    /// <summary>
    /// pcDest must be large enough for the whole source buffer described by pcSource and nID.
    /// Nothing in the signature carries the destination size.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_CopyImageMem(CameraHandle hCam, sbyte* pcSource, int nID, sbyte* pcDest);

    /// <summary>
    /// Copies only nLines lines, so pcDest needs room for nLines lines of the source buffer's
    /// pitch. For example, 100 lines at a 2048-byte pitch need 204800 bytes. The pitch can be read
    /// with is_GetImageMemPitch or is_InquireImageMem.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_CopyImageMemLines(CameraHandle hCam, sbyte* pcSource, int nID, int nLines, sbyte* pcDest);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_AddToSequence(CameraHandle hCam, SafeHandle pcMem, int nID);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ClearSequence(CameraHandle hCam);

    /// <summary>
    /// Three results come back through pointers: a number in *pnNum and two buffer addresses in
    /// *ppcMem and *ppcMemLast.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetActSeqBuf(CameraHandle hCam, int* pnNum, sbyte** ppcMem, sbyte** ppcMemLast);

    /// <summary>
    /// is_LockSeqBuf and is_UnlockSeqBuf take the same nNum and pcMem shape. A buffer locked here
    /// is released by the matching unlock call with the same arguments.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_LockSeqBuf(CameraHandle hCam, int nNum, SafeHandle pcMem);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_UnlockSeqBuf(CameraHandle hCam, int nNum, SafeHandle pcMem);

    /// <summary>
    /// pErr is passed by ref and written by the call. ppcErr is a plain IntPtr, so the caller
    /// supplies the address of its own pointer-sized slot and reads the text pointer from it
    /// afterwards.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetError(CameraHandle hCam, ref int pErr, IntPtr ppcErr);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetErrorReport(CameraHandle hCam, int Mode);

    /// <summary>
    /// The StringBuilder is the character buffer read into or written from, and Count gives how
    /// many characters are transferred starting at Adr. is_WriteEEPROM uses the same shape.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ReadEEPROM(CameraHandle hCam, int Adr, StringBuilder pcString, int Count);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_WriteEEPROM(CameraHandle hCam, int Adr, StringBuilder pcString, int Count);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetColorMode(CameraHandle hCam, int Mode);

    /// <summary>
    /// Two separate outputs, *pnCol and *pnColMode, are both written by the call.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetColorDepth(CameraHandle hCam, int* pnCol, int* pnColMode);

    /// <summary>
    /// HWND is the Vanara.PInvoke window handle type, used here and by is_SetHwnd, is_EnableMessage
    /// and is_InitCamera.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_RenderBitmap(CameraHandle hCam, int nMemID, HWND hwnd, int nMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetDisplayMode(CameraHandle hCam, int Mode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetDisplayPos(CameraHandle hCam, int x, int y);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetHwnd(CameraHandle hCam, HWND hwnd);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetVsyncCount(CameraHandle hCam, int* pIntr, int* pActIntr);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetDLLVersion();

    /// <summary>
    /// The event is handed over as a SafeWaitHandle and selected by which. is_ExitEvent,
    /// is_EnableEvent and is_DisableEvent take the same which value to address the same event.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_InitEvent(CameraHandle hCam, SafeWaitHandle hEv, int which);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ExitEvent(CameraHandle hCam, int which);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_EnableEvent(CameraHandle hCam, int which);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_DisableEvent(CameraHandle hCam, int which);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetExternalTrigger(CameraHandle hCam, int nTriggerMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetTriggerCounter(CameraHandle hCam, int nValue);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetRopEffect(CameraHandle hCam, int effect, int param, int reserved);

    /// <summary>
    /// The new handle is written as a raw uint through phCam, not as a CameraHandle. The caller
    /// wraps it afterwards.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_InitCamera(uint* phCam, HWND hWnd);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ExitCamera(CameraHandle hCam);

    /// <summary>
    /// This overload accepts the raw uint handle written by is_InitCamera. A camera can therefore
    /// be closed before its handle has been turned into a CameraHandle, for example when setup
    /// fails partway.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ExitCamera(uint hCam);

    /// <summary>
    /// BOARDINFO is passed by ref, so the marshaller copies the caller's struct in and the filled
    /// struct back out.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetCameraInfo(CameraHandle hCam, ref uEye.BOARDINFO pInfo);

    /// <summary>
    /// The only member returning uint. The value is the call's result itself, and ulValue is passed
    /// in alongside nInfo.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    uint is_CameraStatus(CameraHandle hCam, int nInfo, uint ulValue);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetCameraType(CameraHandle hCam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetNumberOfCameras(int* pnNumCams);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetUsedBandwidth(CameraHandle hCam);

    /// <summary>
    /// Three doubles are returned through pointers: min, max and intervall, in that order.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetFrameTimeRange(CameraHandle hCam, double* min, double* max, double* intervall);

    /// <summary>
    /// FPS is the requested rate and *newFPS receives the rate that took effect. The two may
    /// differ, so callers should use *newFPS.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetFrameRate(CameraHandle hCam, double FPS, double* newFPS);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetFramesPerSecond(CameraHandle hCam, double* dblFPS);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetSensorInfo(CameraHandle hCam, ref uEye.SENSORINFO pInfo);

    /// <summary>
    /// Unlike is_GetCameraInfo and is_GetSensorInfo, the revision struct is passed as a raw
    /// pointer, so the caller must pin or stack-allocate it.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetRevisionInfo(CameraHandle hCam, uEye.REVISIONINFO* prevInfo);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_EnableAutoExit(CameraHandle hCam, int nMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_EnableMessage(CameraHandle hCam, int which, HWND hWnd);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetHardwareGain(CameraHandle hCam, int nMaster, int nRed, int nGreen, int nBlue);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetWhiteBalance(CameraHandle hCam, int nMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetWhiteBalanceMultipliers(CameraHandle hCam, double dblRed, double dblGreen, double dblBlue);

    /// <summary>
    /// Each multiplier is written through its own double pointer.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetWhiteBalanceMultipliers(CameraHandle hCam, double* pdblRed, double* pdblGreen, double* pdblBlue);

    /// <summary>
    /// factors points to an array of doubles read by the native side. The caller keeps it pinned
    /// for the duration of the call.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetColorCorrection(CameraHandle hCam, int nEnable, double* factors);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetSubSampling(CameraHandle hCam, int mode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ForceTrigger(CameraHandle hCam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetBusSpeed(CameraHandle hCam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetBinning(CameraHandle hCam, int mode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ResetToDefault(CameraHandle hCam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetCameraID(CameraHandle hCam, int nID);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetBayerConversion(CameraHandle hCam, int nMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetHardwareGamma(CameraHandle hCam, int nMode);

    /// <summary>
    /// Takes no camera handle. pucl points to a caller-built list buffer.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetCameraList(void* pucl);

    /// <summary>
    /// Both values are passed by pointer, so the same call can read or write them depending on
    /// param.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetAutoParameter(CameraHandle hCam, int param, double* pval1, double* pval2);

    /// <summary>
    /// The same ref pattern as is_GetCameraInfo, filling UEYE_AUTO_INFO in place.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetAutoInfo(CameraHandle hCam, ref uEye.UEYE_AUTO_INFO pInfo);

    /// <summary>
    /// pHistoMem points to a caller-allocated uint array that receives the histogram for the buffer
    /// nID in the given ColorMode.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetImageHistogram(CameraHandle hCam, int nID, int ColorMode, uint* pHistoMem);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetTriggerDelay(CameraHandle hCam, int nTriggerDelay);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetGainBoost(CameraHandle hCam, int mode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetGlobalShutter(CameraHandle hCam, int mode);

    /// <summary>
    /// Registers are 16-bit; is_SetExtendedRegister passes the value as a ushort, and
    /// is_GetExtendedRegister reads it back through a ushort pointer.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetExtendedRegister(CameraHandle hCam, int index, ushort value);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetExtendedRegister(CameraHandle hCam, int index, ushort* pwValue);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetHWGainFactor(CameraHandle hCam, int nMode, int nFactor);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_Renumerate(CameraHandle hCam, int nMode);

    /// <summary>
    /// pbData must hold at least nLen bytes, for writing here and for reading in is_ReadI2C.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_WriteI2C(CameraHandle hCam, int nDeviceAddr, int nRegisterAddr, byte* pbData, int nLen);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ReadI2C(CameraHandle hCam, int nDeviceAddr, int nRegisterAddr, byte* pbData, int nLen);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetHdrMode(CameraHandle hCam, int* Mode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_EnableHdr(CameraHandle hCam, int Enable);

    /// <summary>
    /// Two results are written, an int through pMaxPxlClk and a double through pMaxFrameRate.
    /// Timeout is an int input.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_SetOptimalCameraTiming(CameraHandle hCam, int Mode, int Timeout, int* pMaxPxlClk, double* pMaxFrameRate);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetSupportedTestImages(CameraHandle hCam, int* SupportedTestImages);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetTestImageValueRange(CameraHandle hCam, int TestImage, int* TestImageValueMin, int* TestImageValueMax);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetSensorTestImage(CameraHandle hCam, int Param1, int Param2);

    /// <summary>
    /// Three ints come back for one ColorMode: the current mode, the default mode and the supported
    /// set.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetColorConverter(CameraHandle hCam, int ColorMode, int* pCurrentConvertMode, int* pDefaultConvertMode, int* pSupportedConvertModes);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetColorConverter(CameraHandle hCam, int ColorMode, int ConvertMode);

    /// <summary>
    /// Waits up to timeout and returns the buffer address in *ppcMem and its id in *imageID. That
    /// pair matches the address and id from is_AllocImageMem.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_WaitForNextImage(CameraHandle hCam, uint timeout, sbyte** ppcMem, int* imageID);

    /// <summary>
    /// is_InitImageQueue and is_ExitImageQueue take only the handle and, for init, a mode.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_InitImageQueue(CameraHandle hCam, int nMode);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_ExitImageQueue(CameraHandle hCam);

    /// <summary>
    /// is_SetTimeout and is_GetTimeout select the timeout with the same nMode value.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetTimeout(CameraHandle hCam, uint nMode, uint Timeout);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetTimeout(CameraHandle hCam, uint nMode, uint* pTimeout);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetDuration(CameraHandle hCam, uint nMode, int* pnTime);

    /// <summary>
    /// A pointer plus an explicit size, so the struct size passed must match _SENSORSCALERINFO.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetSensorScalerInfo(CameraHandle hCam, uEye._SENSORSCALERINFO* pSensorScalerInfo, int nSensorScalerInfoSize);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetSensorScaler(CameraHandle hCam, uint nMode, double dblFactor);

    /// <summary>
    /// The struct goes by ref, but its size is still passed separately. nImageInfoSize should be
    /// the marshalled size of UEYEIMAGEINFO.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_GetImageInfo(CameraHandle hCam, int nImageBufferID, ref uEye.UEYEIMAGEINFO pImageInfo, int nImageInfoSize);

    /// <summary>
    /// From here on, most members follow the command, pointer and size shape of is_CaptureStatus.
    /// The comments above on pParam and the size apply to each of them.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ImageFormat(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_FaceDetection(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Focus(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ImageStabilization(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ScenePreset(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Zoom(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Sharpness(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Saturation(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_TriggerDebounce(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ColorTemperature(CameraHandle hCam, uint nCommand, void* pParam, uint nSizeOfParam);

    /// <summary>
    /// Same shape as the command group, with the selector named nMode instead of nCommand.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_DirectRenderer(CameraHandle hCam, uint nMode, void* pParam, uint SizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_HotPixel(CameraHandle hCam, uint nMode, void* pParam, uint SizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_AOI(CameraHandle hCam, uint nCommand, void* pParam, uint SizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Transfer(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_BootBoost(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_DeviceFeature(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Exposure(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Trigger(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_DeviceInfo(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Callback(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_OptimalCameraTiming(CameraHandle hCam, uint u32Command, void* pParam, uint u32SizeOfParam);

    /// <summary>
    /// The path goes as a managed string with its length passed separately in uFilepathLen. How the
    /// string is converted is left to the ApiFactory attribute.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetStarterFirmware(CameraHandle hCam, string pcFilepath, uint uFilepathLen);

    /// <summary>
    /// Takes an adapter id instead of a camera handle, so it applies without an open camera.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    int is_SetPacketFilter(int iAdapterID, uint uFilterSetting);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_GetComportNumber(CameraHandle hCam, uint* pComportNumber);

    /// <summary>
    /// The MAC address struct is passed by value, and the target is chosen by iID and mac rather
    /// than by a CameraHandle.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_IpConfig(int iID, uEye.UEYE_ETH_ADDR_MAC mac, uint nCommand, void* pParam, uint cbSizeOfParam);

    /// <summary>
    /// Takes no handle at all, so its commands are not tied to one camera.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Configuration(uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_IO(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_AutoParameter(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Convert(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ParameterSet(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_EdgeEnhancement(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_PixelClock(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ImageFile(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Blacklevel(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_ImageBuffer(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Measure(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParam);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_LUT(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParams);

    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Gamma(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParams);

    /// <summary>
    /// The first argument is a raw uint named hf, not a CameraHandle. An opened camera's handle
    /// does not fit here without conversion.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Memory(uint hf, uint nCommand, void* pParam, uint cbSizeOfParam);

    /// <summary>
    /// The last member, with the same command, pointer and size shape as the rest of the group.
    /// </summary>
    [DllImport(CallingConvention = CallingConvention.Cdecl)]
    unsafe int is_Multicast(CameraHandle hCam, uint nCommand, void* pParam, uint cbSizeOfParams);
}
