// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): the HALCON operators the
// callers use. No HALCON runtime and no camera are present: device queries find none, and opening
// or using a frame grabber fails with a HalconException, as HALCON does for a device it cannot find.
using System;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        private static HalconException NoDevice(string op) =>
            new($"HALCON operator {op}: no frame grabber device is available (HALCON runtime not installed)");

        /// <summary>
        /// Information about a frame grabber interface: with no device present every query gives
        /// empty tuples.
        /// </summary>
        public static void InfoFramegrabber(HTuple name, HTuple query, out HTuple information, out HTuple valueList)
        {
            information = new HTuple();
            valueList = new HTuple();
        }

        public static void OpenFramegrabber(HTuple name, HTuple horizontalResolution, HTuple verticalResolution,
            HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple field,
            HTuple bitsPerChannel, HTuple colorSpace, HTuple generic, HTuple externalTrigger, HTuple cameraType,
            HTuple device, HTuple port, HTuple lineIn, out HTuple acqHandle)
            => throw NoDevice(nameof(OpenFramegrabber));

        public static void CloseFramegrabber(HTuple acqHandle) => throw NoDevice(nameof(CloseFramegrabber));

        public static void GetFramegrabberParam(HTuple acqHandle, HTuple param, out HTuple value)
            => throw NoDevice(nameof(GetFramegrabberParam));

        public static void SetFramegrabberParam(HTuple acqHandle, HTuple param, HTuple value)
            => throw NoDevice(nameof(SetFramegrabberParam));

        public static void SetFramegrabberCallback(HTuple acqHandle, HTuple callbackType, HTuple callbackFunction, HTuple userContext)
            => throw NoDevice(nameof(SetFramegrabberCallback));

        public static void GrabImageStart(HTuple acqHandle, HTuple maxDelay) => throw NoDevice(nameof(GrabImageStart));

        public static void GrabImageAsync(out HObject image, HTuple acqHandle, HTuple maxDelay)
            => throw NoDevice(nameof(GrabImageAsync));

        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
            => throw NoDevice(nameof(GetImagePointer1));

        public static void GetImageTime(HObject image, out HTuple mSecond, out HTuple second, out HTuple minute,
            out HTuple hour, out HTuple day, out HTuple yDay, out HTuple month, out HTuple year)
            => throw NoDevice(nameof(GetImageTime));

        public static void ClearMutex(HMutex mutex) => mutex.Clear();

        /// <summary>
        /// Sets a system parameter of the HALCON runtime, which is not present here.
        /// </summary>
        public static void SetSystem(HTuple systemParameter, HTuple value) => throw NoDevice(nameof(SetSystem));
    }
}
