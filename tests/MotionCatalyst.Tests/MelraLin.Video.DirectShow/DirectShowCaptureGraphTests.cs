/*
 * Drives one failed start of a DirectShow streamer built from hand-made fakes and checks what the
 * failure leaves behind. The hardware system and streamer sit on a device model with no devices, a
 * clock factory that records each clock it makes, and immediate schedulers. The open scope holds a
 * source filter whose pin enumerator yields nothing. Constructing DirectShowAcquisitionScope with
 * an owned RecordingPool must throw VideoException. After that, the pool and the single clock
 * created must be disposed, the streamer must have no active pixel format, and the open scope must
 * still hold its filter.
 */
using System.Reactive.Linq;
using DirectShowLib;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Xunit;
using VideoSourceDirectShow = MelraLin.Video.DirectShow.VideoSourceDirectShow;

namespace MotionCatalyst.Tests.VideoDirectShow
{
    /// <summary>
    /// Starting a DirectShow streamer builds a capture graph around the open device's source filter. Here
    /// (no DirectShow, no device) the capture pin can never be connected to the sample grabber, which is
    /// the start's failure path: it must fail as an unsupported format and give back what the start took.
    /// </summary>
    public sealed class DirectShowCaptureGraphTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so logging is ready
        /// before any test builds a scope.
        /// </summary>
        static DirectShowCaptureGraphTests()
        {
            // The scopes log through the Video logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void A_start_that_cannot_connect_the_capture_pin_fails_as_unsupported_format_releasing_pool_and_clock_and_keeping_the_device_open()
        {
            var clocks = new Clocks();
            // One Clocks object serves as both the clock factory and the timer factory, and the
            // hardware system must initialize before the streamer is built on it.
            using var hardwareSystem = new HardwareSystemVideoDirectShow(new NoDevices(), new GraphSettings(), clocks, clocks, new ImmediateSchedulers(), null);
            Assert.True(hardwareSystem.Initializer.Initialize());
            var id = new VideoSourceIdentifier("@device:pnp:cam", VideoSourceTypeEnum.DirectShow);
            using var streamer = new VideoStreamerDirectShow(id, hardwareSystem, clocks, clocks, new GraphSettings(), new ImmediateSchedulers(), null);

            var sourceFilter = new PinlessSourceFilter();
            using var openScope = new DirectShowOpenScope(new VideoSourceDirectShow(id, "Cam"), sourceFilter);
            // Ref.Own hands the pool to the scope, so disposing it on the failure path is the
            // scope's job, which pool.Disposed checks.
            var pool = new RecordingPool();

            // The whole start runs inside the constructor, so the failure surfaces as an exception
            // from new.
            var exception = Assert.Throws<VideoException>(() =>
                new DirectShowAcquisitionScope(openScope, Ref<IVideoBufferPool>.Own(pool), clocks, streamer, Task.Factory));

            Assert.Equal(VideoErrorEnum.UnsupportedVideoFormat, exception.ErrorType);
            Assert.True(pool.Disposed);
            // Assert.Single also proves that exactly one clock was made during the attempt.
            Assert.True(Assert.Single(clocks.Created).Disposed);
            Assert.Null(streamer.ActivePixelFormat);
            // The device stays open with its source filter, ready for the next start.
            Assert.Same(sourceFilter, openScope.SourceFilter);
        }

        /// <summary>A source filter without pins, as no device offers any here.</summary>
        private sealed class PinlessSourceFilter : IBaseFilter, IEnumPins
        {
            /// <summary>
            /// The filter acts as its own pin enumerator, so Next below answers the enumeration.
            /// </summary>
            public int EnumPins(out IEnumPins ppEnum)
            {
                ppEnum = this;
                return 0;
            }

            public int QueryFilterInfo(out FilterInfo pInfo)
            {
                pInfo = new FilterInfo { achName = "Cam" };
                return 0;
            }

            public int QueryVendorInfo(out string pVendorInfo)
            {
                pVendorInfo = null;
                return 0;
            }

            /// <summary>
            /// In COM, 1 is S_FALSE: no pin is filled in, so the enumeration is at its end from the
            /// start.
            /// </summary>
            public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched) => 1;

            public int Reset() => 0;
        }

        private sealed class Clock : IPrecisionClock
        {
            public bool Disposed { get; private set; }
            public ClockEpoch Epoch => ClockEpoch.System;
            public TimeSpan GetTimeSpan() => TimeSpan.FromTicks(System.Diagnostics.Stopwatch.GetTimestamp());
            public void Dispose() => Disposed = true;
        }

        private sealed class Clocks : IPrecisionClockFactory, IPrecisionTimerFactory
        {
            public List<Clock> Created { get; } = [];
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);

            /// <summary>
            /// Records each clock it makes so that the test can check afterwards whether each one
            /// was disposed.
            /// </summary>
            public IPrecisionClock CreateClock(bool highPrecision)
            {
                var clock = new Clock();
                Created.Add(clock);
                return clock;
            }

            public IPrecisionTimerObs Create(TimeSpan period) => throw new NotSupportedException();
            public void Dispose() { }
        }

        /// <summary>A buffer pool that only records whether it was released.</summary>
        private sealed class RecordingPool : IVideoBufferPool
        {
            public bool Disposed { get; private set; }
            /// <summary>
            /// Only Dispose records anything; the observables, GetRingBufferTimeInterval and Stop
            /// throw NotSupportedException, and the frame methods ignore their input.
            /// </summary>
            public IObservable<TimeSpan> AverageTimePerFrame => throw new NotSupportedException();
            public IReadOnlyList<IVideoSink> Sinks { get; set; } = [];
            public IObservable<int> NumFramesDropped => throw new NotSupportedException();
            public IObservable<int> NumFramesReceived => throw new NotSupportedException();
            public void FrameDropped(Ref<IVideoFrame> videoFrame) { }
            public void FrameReceived(Ref<IVideoFrame> videoFrame, bool canDelayCopy) { }
            public void FramesDropped(uint num) { }
            public TimeInterval GetRingBufferTimeInterval() => throw new NotSupportedException();
            public Task<RefArray<IVideoFrame>> Stop(IStopConfiguration stopConfiguration, CancellationToken ct = default) => throw new NotSupportedException();
            public void Dispose() => Disposed = true;
        }

        private sealed class NoDevices : IWindowsDeviceModel
        {
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback, Func<DeviceInfo, bool> filter = null)
                => throw new NotSupportedException();

            /// <summary>
            /// The change set never emits, so no device ever appears; AddDeviceCallback throws if
            /// anything asks for it.
            /// </summary>
            public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass, Func<DeviceInfo, bool> filter = null)
                => Observable.Never<IChangeSet<DeviceInfo>>();

            public void Dispose() { }
        }

        /// <summary>
        /// Left at defaults: debug logging, ROT and verbose options are off, DVDelay is zero, and
        /// the directory and profile are null.
        /// </summary>
        private sealed class GraphSettings : IDSGraphSettings
        {
            public bool DebugDirectshowGraphLogging { get; set; }
            public DirectoryInfo DebugDirectshowGraphLoggingDirectory { get; set; }
            public bool DebugDirectshowGraphROT { get; set; }
            public bool DebugDirectshowVerboseIC { get; set; }
            public TimeSpan DVDelay { get; set; }
            public string OverrideScreenCaptureWmEncProfile { get; set; }
        }
    }
}
