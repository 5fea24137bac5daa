using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.Collect.AxioForce.PInvoke;

namespace MelraLin.Collect.AxioForce.Wrappers;

public sealed partial class AxioForceDataQueue
{
    /// <summary>
    /// Address of <see cref="OnDataEventStatic"/>, the cdecl callback the SDK's fast data listener
    /// calls with each batch of events.
    /// </summary>
    public static unsafe nint CallbackFunctionPointer =>
        (nint)(delegate* unmanaged[Cdecl]<nint, nuint, nint, void>)&OnDataEventStatic;

    /// <summary>
    /// Copies a batch of native events into the channel. The native arrays are only valid during
    /// the callback, so everything is copied; an event that does not fit is counted as dropped.
    /// </summary>
    private unsafe void ProcessEvents(DeviceEventNative* events, nuint eventCount)
    {
        // One arrival time for the whole batch: the events arrived together.
        var arrivalTicks = Stopwatch.GetTimestamp();

        for (nuint i = 0; i < eventCount; i++)
        {
            var ev = events + i;
            var data = ev->Data;
            var dataCount = ev->DataCount;

            // Data holds Fx, Fy, Fz, Mx, My, Mz; missing values read as zero.
            var raw = new RawDataEvent(
                ev->Timestamp,
                ComputeNameHash(ev->Name),
                arrivalTicks,
                ValueAt(data, dataCount, 0),
                ValueAt(data, dataCount, 1),
                ValueAt(data, dataCount, 2),
                ValueAt(data, dataCount, 3),
                ValueAt(data, dataCount, 4),
                ValueAt(data, dataCount, 5),
                ev->SensorCount,
                CopyInternalData(ev->InternalData, ev->InternalDataCount));

            if (!_channel.Writer.TryWrite(raw))
            {
                Interlocked.Increment(ref _droppedEvents);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe float ValueAt(double* data, nuint count, int index)
        => data != null && (nuint)index < count ? (float)data[index] : 0f;

    private static unsafe float[] CopyInternalData(double* data, nuint count)
    {
        if (data == null || count == 0)
        {
            return Array.Empty<float>();
        }

        var values = new float[(int)count];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = (float)data[i];
        }

        return values;
    }
}
