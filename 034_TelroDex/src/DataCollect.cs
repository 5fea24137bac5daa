/*
 * Declares the callback signatures for device events: data frames, status codes, device ordering,
 * log text and per-device timestamps.
 */
using System;
using System.Runtime.InteropServices;

namespace TelroDex
{
    public delegate void DataEventHandler(DataFrame[] data);
    public interface ITorbetroDeviceEvents
    {
        [DispId(1)] void DataEvent(DataFrame[] data);
        [DispId(2)] void StatusEvent(int status);
        /// <summary>
        /// Because orderArray is passed by ref, a handler can replace the array and the caller sees
        /// the new one.
        /// </summary>
        [DispId(3)] void DeviceSortEvent( DeviceList pInfos, ref int[] orderArray );
        [DispId(4)] void DeviceLogEvent(String logText);
    }
    public delegate long DeviceTimestampEventHandler(int deviceID);
}
