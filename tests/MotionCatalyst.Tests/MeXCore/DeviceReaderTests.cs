/*
 * Drives DeviceReader's recording loop through ScriptedReader, whose read plays back a queue of
 * reply functions and returns null once the queue is empty. Record starts recording, waits until
 * the reader returns to Idle by itself, and then stops it. Each test therefore sees the loop end
 * on its own before checking the session's slots, the state and the kept exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MeXCore;
using Xunit;

namespace MotionCatalyst.Tests.MeXCoreParts
{
    /// <summary>
    /// The recording loop every device reader runs: frames go into the session made by
    /// createSession; the end of the device's frames or a failure leaves a null slot, the reader
    /// Idle and the failure in RaisedException / DeviceState.
    /// </summary>
    public class DeviceReaderTests
    {
        [Fact]
        public void Recording_stores_each_frame_and_ends_with_a_null_slot_when_the_device_has_no_more()
        {
            // Two frames and then an empty queue: the loop stores 1, then 2, then the closing
            // null, three slots in all.
            var reader = new ScriptedReader(null, Reply(1), Reply(2));
            SessionData session = reader.createSession();

            Record(reader);

            Assert.Equal(3, session.FramesCount);
            Assert.Equal(1, session.getFrame(0).getData(0, 0));
            Assert.Equal(2, session.getFrame(1).getData(0, 0));
            Assert.Null(session.getFrame(2));
            Assert.Equal(DeviceState.OK, reader.DeviceState);
            Assert.Null(reader.RaisedException);
            Assert.Equal(1, reader.ShutdownCalls);
        }

        [Theory]
        [InlineData(true, DeviceState.InitError, 1)]
        [InlineData(false, DeviceState.ReadError, 2)]
        public void A_device_failure_is_kept_and_ends_the_session_with_a_null_slot(bool failInInit, DeviceState expectedState, int expectedSlots)
        {
            var failure = new System.IO.IOException("port gone");
            // With failInInit, init throws before any read, so only the closing null slot exists.
            // Otherwise the first reply is stored, the second throws, and the session holds a
            // frame plus a null.
            var reader = new ScriptedReader(failInInit ? failure : null, Reply(1), () => throw failure);
            SessionData session = reader.createSession();

            Record(reader);

            Assert.Same(failure, reader.RaisedException);
            Assert.Equal(expectedState, reader.DeviceState);
            Assert.Equal(expectedSlots, session.FramesCount);
            Assert.Null(session.getFrame(session.FramesCount - 1));
        }

        private static void Record(ScriptedReader reader)
        {
            reader.recordSession();
            // The 5 s limit keeps a loop that never ends from hanging the test.
            Assert.True(SpinWait.SpinUntil(() => reader.State == ReaderState.Idle, 5000));
            reader.stopRecording();
        }

        private static Func<Frame> Reply(int value)
        {
            return () =>
            {
                // A 1 by 1 frame whose single sensor carries the value, so tests identify frames
                // by getData(0, 0).
                var f = new Frame(1, 1);
                f.setData(0, 0, value);
                return f;
            };
        }

        private sealed class ScriptedReader : DeviceReader
        {
            private readonly Queue<Func<Frame>> _replies;
            private readonly Exception _initFailure;

            public ScriptedReader(Exception initFailure, params Func<Frame>[] replies)
                : base("scripted", new DeviceSettings())
            {
                _initFailure = initFailure;
                _replies = new Queue<Func<Frame>>(replies);
            }

            public int ShutdownCalls { get; private set; }

            protected override void init()
            {
                if (_initFailure != null)
                    throw _initFailure;
            }

            protected override void shutdown()
            {
                // Counted so tests can check that shutdown runs exactly once when recording ends.
                ShutdownCalls++;
            }

            protected override Frame readFrameFromDevice(out DateTime timestamp)
            {
                timestamp = DateTime.Now;
                // Null marks the end of the device's frames. A reply function that throws passes
                // its exception straight out of the read.
                return _replies.Count > 0 ? _replies.Dequeue()() : null;
            }
        }
    }
}
