/*
 * Drives SampleGrabberFrameDelivery, which is built from a buffer pool and a stop callback and
 * passes each frame to the pool through Deliver. RecordingPool records every frame it is offered
 * and then, if it was given an exception factory, throws. One test double therefore covers the
 * normal path, the closed pool and the failing pool. A local counter captured by the stop lambda
 * shows how often the delivery asked the graph to stop. Deliver returns 0 in every case shown, so
 * the outcome is visible only through the recorded frames and the stop count.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.VideoRenderers;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.VideoDirectShow
{
    /// <summary>
    /// The sample grabber callback hands each frame to the buffer pool; what the pool throws must never go back
    /// into DirectShow's streaming thread, and a pool the consumer has closed stops the graph.
    /// </summary>
    public class SampleGrabberFrameDeliveryTests
    {
        public SampleGrabberFrameDeliveryTests()
        {
            // Logging is set up for each test instance, because failed deliveries are logged.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public void Deliver_HandsTheFrameToThePool_AndLeavesTheGraphRunning()
        {
            // A null failure factory makes FrameReceived record the frame and return normally.
            var pool = new RecordingPool(null);
            var stops = 0;
            // The lambda captures the local stops, so the test reads the incremented count after
            // Deliver returns.
            var delivery = new SampleGrabberFrameDelivery(pool, () => stops++);
            // Ref.Own wraps the frame, and the assertion compares Value to show that the same
            // frame object reached the pool.
            var frame = Ref.Own<IVideoFrame>(new StubFrame());

            var result = delivery.Deliver(frame);

            // The failure tests also expect 0, so the return value never signals a pool problem to
            // the caller.
            Assert.Equal(0, result);
            Assert.Same(frame.Value, Assert.Single(pool.Received).Value);
            Assert.Equal(0, stops);
        }

        [Fact]
        public void Deliver_ToAClosedPool_StopsTheGraphForEveryRejectedFrame()
        {
            // The factory creates a new VideoBufferPoolClosedException on each call, after the
            // pool has already recorded the frame.
            var pool = new RecordingPool(() => new VideoBufferPoolClosedException());
            var stops = 0;
            var delivery = new SampleGrabberFrameDelivery(pool, () => stops++);

            Assert.Equal(0, delivery.Deliver(Ref.Own<IVideoFrame>(new StubFrame())));
            Assert.Equal(0, delivery.Deliver(Ref.Own<IVideoFrame>(new StubFrame())));

            // Two rejected frames give a count of 2, so the stop callback runs on every rejection,
            // not once per delivery object.
            Assert.Equal(2, stops);
        }

        [Theory]
        [InlineData(typeof(OutOfMemoryException))]
        [InlineData(typeof(InvalidOperationException))]
        public void Deliver_WhenThePoolFails_DropsTheFrameWithoutThrowingOrStopping(Type exceptionType)
        {
            // Activator.CreateInstance calls the parameterless constructor and returns object?,
            // hence the cast and the null-forgiving operator.
            var pool = new RecordingPool(() => (Exception)Activator.CreateInstance(exceptionType)!);
            var stops = 0;
            var delivery = new SampleGrabberFrameDelivery(pool, () => stops++);

            // Repeated failures inside the log window are only counted; none may escape.
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(0, delivery.Deliver(Ref.Own<IVideoFrame>(new StubFrame())));
            }

            // Every frame still reached the pool before it threw, and unlike a closed pool,
            // neither failure type called the stop callback.
            Assert.Equal(3, pool.Received.Count);
            Assert.Equal(0, stops);
        }

        /// <summary>A frame the pool only passes around.</summary>
        private sealed class StubFrame : IVideoFrame
        {
            /// <summary>
            /// Only the 40 ms time span and reference equality carry data; members that would need
            /// real image data throw NotSupportedException.
            /// </summary>
            public TimeSpan MediaTimeEnd => TimeSpan.FromMilliseconds(40);
            public TimeSpan MediaTimeStart => TimeSpan.Zero;
            public ImageMediaType MediaType => throw new NotSupportedException();
            public NativeImage Image => throw new NotSupportedException();
            public InterlaceOptions Interlaced => default;
            public ImageProcessingTransforms? ProcessingTransforms => null;
            public IVideoFrame Clone(TimeSpan offset) => throw new NotSupportedException();
            public Ref<NativeImage> ShareImage() => throw new NotSupportedException();
            public bool Equals(IVideoFrame? other) => ReferenceEquals(this, other);
            public void Dispose()
            {
            }
        }

        /// <summary>A buffer pool that records the frames offered to it and throws what it is told to.</summary>
        private sealed class RecordingPool : IVideoBufferPool
        {
            /// <summary>
            /// When _failure is null, frames are only recorded; otherwise each offer throws a newly
            /// built exception.
            /// </summary>
            private readonly Func<Exception>? _failure;

            public RecordingPool(Func<Exception>? failure)
            {
                _failure = failure;
            }

            public List<Ref<IVideoFrame>> Received { get; } = new();

            public void FrameReceived(Ref<IVideoFrame> videoFrame, bool canDelayCopy)
            {
                // The frame is recorded before the throw, so Received counts failed offers too.
                Received.Add(videoFrame);
                if (_failure != null)
                {
                    throw _failure();
                }
            }

            /// <summary>
            /// The members the delivery does not reach in these tests throw NotSupportedException;
            /// Sinks starts empty.
            /// </summary>
            public IObservable<TimeSpan> AverageTimePerFrame => throw new NotSupportedException();
            public IReadOnlyList<IVideoSink> Sinks { get; set; } = Array.Empty<IVideoSink>();
            public IObservable<int> NumFramesDropped => throw new NotSupportedException();
            public IObservable<int> NumFramesReceived => throw new NotSupportedException();
            public void FrameDropped(Ref<IVideoFrame> videoFrame) => throw new NotSupportedException();
            public void FramesDropped(uint num) => throw new NotSupportedException();
            public TimeInterval GetRingBufferTimeInterval() => throw new NotSupportedException();
            public Task<RefArray<IVideoFrame>> Stop(IStopConfiguration stopConfiguration, CancellationToken ct = default) => throw new NotSupportedException();
            public void Dispose()
            {
            }
        }
    }
}
