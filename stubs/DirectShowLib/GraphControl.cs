// Stand-in for DirectShowLib (COM interop for DirectShow): controlling a filter graph (state, clock,
// events, seeking, position) and the 64-bit value DirectShow passes by pointer. There is no DirectShow
// here, so no object implements these interfaces: a graph built from the stand-in FilterGraph has no
// events, no seeking and no stream settings.
using System;

namespace DirectShowLib
{
    public interface IMediaFilter : IPersist
    {
        int Stop();

        int Pause();

        /// <summary>Runs the filter with its stream time starting at the given reference time (100 ns).</summary>
        int Run(long tStart);

        int GetState(int dwMilliSecsTimeout, out FilterState filtState);

        int SetSyncSource(IReferenceClock pClock);

        int GetSyncSource(out IReferenceClock pClock);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
    }

    public interface IMediaEvent
    {
        /// <summary>Takes the next event off the queue, waiting up to msTimeout; returns an HRESULT.</summary>
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);

        /// <summary>Waits up to msTimeout for the graph to complete; returns an HRESULT.</summary>
        int WaitForCompletion(int msTimeout, out EventCode pEvCode);

        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
    }

    public interface IMediaEventEx : IMediaEvent
    {
        /// <summary>Has the graph post lMsg to the window for each event (IntPtr.Zero stops it).</summary>
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0x0,
        AbsolutePositioning = 0x1,
        RelativePositioning = 0x2,
        IncrementalPositioning = 0x3,
        PositioningBitsMask = 0x3,
        SeekToKeyFrame = 0x4,
        ReturnTime = 0x8,
        Segment = 0x10,
        NoFlush = 0x20
    }

    [Flags]
    public enum AMSeekingSeekingCapabilities
    {
        None = 0x0,
        CanSeekAbsolute = 0x1,
        CanSeekForwards = 0x2,
        CanSeekBackwards = 0x4,
        CanGetCurrentPos = 0x8,
        CanGetStopPos = 0x10,
        CanGetDuration = 0x20,
        CanPlayBackwards = 0x40,
        CanDoSegments = 0x80,
        Source = 0x100
    }

    public interface IMediaSeeking
    {
        int CheckCapabilities(ref AMSeekingSeekingCapabilities pCapabilities);

        int GetDuration(out long pDuration);

        int GetCurrentPosition(out long pCurrent);

        /// <summary>Sets the current and stop positions (null leaves one unchanged); returns an HRESULT.</summary>
        int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);

        int SetRate(double dRate);

        int GetRate(out double pdRate);
    }

    public interface IMediaPosition
    {
        /// <summary>Reads the current position in seconds; returns an HRESULT.</summary>
        int get_CurrentPosition(out double pllTime);
    }

    public interface IBasicVideo
    {
    }

    /// <summary>Stream settings of a graph (synchronising on stream offsets, the latency it may add).</summary>
    public interface IAMGraphStreams
    {
        int SyncUsingStreamOffset(bool bUseStreamOffset);

        int SetMaxGraphLatency(long rtMaxGraphLatency);
    }

    /// <summary>
    /// A 64-bit value passed to DirectShow by pointer, so that null can stand for "none".
    /// </summary>
    public class DsLong
    {
        private readonly long _value;

        public DsLong(long value)
        {
            _value = value;
        }

        public long ToInt64()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }

        public static implicit operator DsLong(long value)
        {
            return new DsLong(value);
        }

        public static implicit operator long(DsLong value)
        {
            return value._value;
        }
    }
}
