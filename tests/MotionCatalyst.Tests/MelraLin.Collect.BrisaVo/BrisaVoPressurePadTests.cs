/*
 * Tests a BrisaVo pressure-pad streamer by driving it with scripted fakes. The fake pad takes its
 * connect outcomes and read batches from queues. Each fake frame's value encodes its column and
 * row. The clock factory gives every clock it creates one shared queue of times. Each test builds
 * a streamer around these fakes, initializes or starts it, and checks the samples, times, units,
 * states and errors it reports. The scripted clock times are used up in the order the streamer
 * reads them, so each list must match how many reads the test makes.
 */
using System.Drawing;
using BrisaVo.Api;
using BrisaVo.SDK;
using BrisaVo.SDK.Exceptions;
using BrisaVo.SDK.Models;
using MelraLin.Collect.BrisaVo;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using UnitsNet.Units;
using Xunit;

namespace MotionCatalyst.Tests.Collect.BrisaVo
{
    public class BrisaVoPressurePadTests
    {
        public BrisaVoPressurePadTests()
        {
            // The streamer logs through a prefixed Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>Frame value at column x, row y: 10x + y.</summary>
        private sealed class Frame(int width, int height, BrisaVoDataUnits units, DateTime timeStamp, double scale = 1) : IDataFrame
        {
            public Size Size => new(width, height);
            public double Scale => scale;
            public BrisaVoDataUnits Units => units;
            public DateTime TimeStamp => timeStamp;
            /// <summary>
            /// Mapping 10x + y lets an assertion recover where a value came from: 21 was read at
            /// column 2, row 1, as long as frames stay under 10 rows.
            /// </summary>
            public double Get(int x, int y) => 10 * x + y;
        }

        /// <summary>A pad that answers each connect with the next scripted error (null: connected) and each read with the next batch.</summary>
        private sealed class ScriptedPad : IBrisaVoDevice
        {
            /// <summary>
            /// When this queue is empty, every later Connect succeeds. So the "aborted once" case
            /// can only end Idle if the streamer calls Connect a second time.
            /// </summary>
            public Queue<Exception> ConnectErrors { get; } = new();
            public Queue<IDataFrame[]> Batches { get; } = new();
            public IBrisaVoSettings Settings => null;
            public AcquisitionDeviceState State { get; set; } = AcquisitionDeviceState.NotInitialized;
            public Exception LastError { get; private set; }
            public string GetSerialNumber() => "12";
            public string GetFirmwareVersion() => "1.00";

            public bool StartBatch()
            {
                State = AcquisitionDeviceState.Running;
                return true;
            }

            public void StopBatch() => State = AcquisitionDeviceState.Initialized;
            public IDataFrame ReadOne() => null;
            public IDataFrame GetLast() => null;
            /// <summary>
            /// Once the scripted batches run out, further reads get an empty array instead of an
            /// exception.
            /// </summary>
            public IDataFrame[] GetAll() => Batches.Count > 0 ? Batches.Dequeue() : [];

            public bool Connect()
            {
                // LastError is overwritten on every call, so a successful connect clears an
                // earlier failure.
                LastError = ConnectErrors.Count > 0 ? ConnectErrors.Dequeue() : null;
                if (LastError != null)
                    return false;
                State = AcquisitionDeviceState.Initialized;
                return true;
            }

            public void Disconnect() => State = AcquisitionDeviceState.NotInitialized;
        }

        /// <summary>Each read of the clock gives the next scripted time.</summary>
        private sealed class ScriptedClock(Queue<TimeSpan> times) : IPrecisionClock
        {
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            /// <summary>
            /// Dequeue throws InvalidOperationException if the streamer reads the clock more times
            /// than the test scripted.
            /// </summary>
            public TimeSpan GetTimeSpan() => times.Dequeue();
            public void Dispose() { }
        }

        private sealed class ClockFactory(params double[] readsMs) : IPrecisionClockFactory
        {
            /// <summary>
            /// This single queue backs every clock the factory creates, so reads made through
            /// different clocks share one sequence of times.
            /// </summary>
            private readonly Queue<TimeSpan> _times = new(readsMs.Select(TimeSpan.FromMilliseconds));
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => new ScriptedClock(_times);
            public void Dispose() { }
        }

        private static readonly DateTime T0 = new(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        private static readonly PressurePadAddress Port = new("COM3", PressurePadDeviceType.BrisaVo);

        /// <summary>
        /// Serial 12 and firmware 1.0 match what ScriptedPad reports from GetSerialNumber and
        /// GetFirmwareVersion; productId selects the pad model.
        /// </summary>
        private static PressurePadIdentifier Pad(int productId = 0) => BrisaVoFirmwareIdentifierParser.IdFromDevice(12, 1.0, productId);

        /// <summary>
        /// Every frame is 3 columns by 2 rows in raw units, stamped T0 plus its offset, so offsets
        /// give the spacing inside a batch.
        /// </summary>
        private static IDataFrame[] Batch(params double[] frameOffsetsMs) =>
            frameOffsetsMs.Select(ms => (IDataFrame)new Frame(3, 2, BrisaVoDataUnits.Raw, T0.AddMilliseconds(ms))).ToArray();

        /// <summary>A running pad measuring through the streamer; the clock is read twice per read.</summary>
        private static PressurePadStreamerBrisaVo Measuring(ScriptedPad pad, PressurePadIdentifier id, params double[] clockReadsMs)
        {
            // The pad already reports Running when the streamer is built, before Start is called.
            pad.State = AcquisitionDeviceState.Running;
            var streamer = new PressurePadStreamerBrisaVo(id, Port, new ClockFactory(clockReadsMs), pad);
            streamer.Start();
            return streamer;
        }

        [Theory]
        [InlineData(BrisaVoDataUnits.Bar, "Bar")]
        [InlineData(BrisaVoDataUnits.RawAdc, null)]
        [InlineData(BrisaVoDataUnits.Psi, null)]
        [InlineData(BrisaVoDataUnits.Raw, null)]
        public void Samples_carry_bar_as_their_unit_only_for_frames_in_bar_and_keep_the_frames_scale(BrisaVoDataUnits units, string expectedUnit)
        {
            var pad = new ScriptedPad();
            pad.Batches.Enqueue([new Frame(3, 2, units, T0, scale: 0.25)]);
            // Two clock reads cover the single Read below, both at 100 ms.
            using var streamer = Measuring(pad, Pad(), 100, 100);

            var sample = Assert.Single(streamer.Read());

            // Null-conditional ToString makes a missing unit compare as null, which is what every
            // non-bar case expects.
            Assert.Equal(expectedUnit, sample.Unit?.ToString());
            Assert.Equal(expectedUnit == null ? (PressureUnit?)null : PressureUnit.Bar, streamer.PressureSampleUnit);
            Assert.Equal(0.25, sample.Scale);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(6, true)] // product 6: the dual BP-4951 delivers its rows upside down
        public void A_frame_becomes_a_sample_with_mirrored_columns_and_rows_flipped_for_the_dual_4951(int productId, bool flipped)
        {
            var pad = new ScriptedPad();
            pad.Batches.Enqueue([new Frame(3, 2, BrisaVoDataUnits.Raw, T0)]);
            using var streamer = Measuring(pad, Pad(productId), 100, 100);

            var data = Assert.Single(streamer.Read()).Data;

            Assert.Equal(2, data.GetLength(0));
            Assert.Equal(3, data.GetLength(1));
            for (var row = 0; row < 2; row++)
            for (var column = 0; column < 3; column++)
            {
                var frameRow = flipped ? 1 - row : row;
                // Sample column c holds frame column 2 - c. For example, data[0, 0] is 20
                // unflipped, and 21 when the rows are flipped for product 6.
                Assert.Equal(10 * (2 - column) + frameRow, data[row, column]);
            }
        }

        [Fact]
        public void Sample_times_spread_a_batch_back_from_the_read_time_and_follow_on_from_the_last_sample()
        {
            var pad = new ScriptedPad();
            // 4 frames over 30 ms, read between 100 and 104 ms; then 2 frames 10 ms apart, read between 120 and 122 ms.
            pad.Batches.Enqueue(Batch(0, 10, 20, 30));
            pad.Batches.Enqueue(Batch(40, 50));
            using var streamer = Measuring(pad, Pad(), 100, 104, 120, 122);

            // The first batch keeps its 10 ms frame spacing and ends at the read midpoint (100 +
            // 104) / 2 = 102, giving 72 to 102. The second ends at 121, the midpoint of 120 and
            // 122, and its first sample lands at 112, after the previous last sample at 102.
            Assert.Equal(new double[] { 72, 82, 92, 102 }, streamer.Read().Select(s => s.Time.TotalMilliseconds));
            Assert.Equal(new double[] { 112, 121 }, streamer.Read().Select(s => s.Time.TotalMilliseconds));
        }

        [Fact]
        public void A_batch_whose_frames_span_no_time_is_dropped()
        {
            var pad = new ScriptedPad();
            // Three frames all stamped at 10 ms span no time, so the first Read gives nothing; the
            // next batch spans 10 ms and gives both of its frames.
            pad.Batches.Enqueue(Batch(10, 10, 10));
            pad.Batches.Enqueue(Batch(20, 30));
            using var streamer = Measuring(pad, Pad(), 100, 100, 200, 200);

            Assert.Empty(streamer.Read());
            Assert.Equal(2, streamer.Read().Count);
        }

        [Fact]
        public void A_batch_ended_by_the_null_of_a_stopped_device_gives_its_frames_without_an_error()
        {
            var pad = new ScriptedPad();
            // The trailing null ends the batch. Only the two real frames become samples, and the
            // assertions below also expect no Error event.
            pad.Batches.Enqueue([.. Batch(0, 10), null]);
            using var streamer = Measuring(pad, Pad(), 100, 104);
            var errors = new List<PressurePadErrorType>();
            streamer.Error += (_, args) => errors.Add(args.Error.Error);

            Assert.Equal(new double[] { 92, 102 }, streamer.Read().Select(s => s.Time.TotalMilliseconds));
            Assert.Empty(errors);
        }

        /// <summary>
        /// Columns are: the case name, the connect errors queued in order, the exception type
        /// Initialize should throw (null for none), the final state, and the single error type the
        /// Error event should report (null for none).
        /// </summary>
        public static TheoryData<string, Exception[], Type, PPDeviceState, PressurePadErrorType?> ConnectOutcomes => new()
        {
            { "answers", [], null, PPDeviceState.Idle, null },
            { "port setup aborted once", [new Exception("aborted", new OperationCanceledException())], null, PPDeviceState.Idle, null },
            { "port setup aborted twice",
                [new Exception("aborted", new OperationCanceledException()), new Exception("aborted", new OperationCanceledException())],
                typeof(PressurePadPortSetupAbortedException), PPDeviceState.NotInitialized, null },
            { "no reply", [new UnexpectedDeviceResponseException("no reply")], typeof(PressurePadConnectNoReplyException), PPDeviceState.NotInitialized, null },
            { "port used by another program", [new Exception("denied", new UnauthorizedAccessException())], null, PPDeviceState.NotInitialized,
                PressurePadErrorType.CouldNotConnect },
            { "no device on the port", [new MexException("No device found")], typeof(MexException), PPDeviceState.NotInitialized, null },
        };

        [Theory]
        [MemberData(nameof(ConnectOutcomes))]
        public void Initialize_connects_or_reports_why_the_pad_is_not_connected(
            string pad, Exception[] connectErrors, Type thrown, PPDeviceState state, PressurePadErrorType? reported)
        {
            var device = new ScriptedPad();
            foreach (var error in connectErrors)
                device.ConnectErrors.Enqueue(error);
            using var streamer = new PressurePadStreamerBrisaVo(Pad(), Port, new ClockFactory(), device);
            var errors = new List<PressurePadErrorType>();
            streamer.Error += (_, args) => errors.Add(args.Error.Error);

            // Record.Exception returns null when Initialize does not throw, so the cases that
            // expect no exception compare null with null.
            var exception = Record.Exception(streamer.Initialize);

            // Comparing exact types means a subclass of the expected exception fails the case; the
            // message names the case and shows what was thrown.
            Assert.True(thrown == exception?.GetType(), $"{pad}: {exception}");
            Assert.Equal(state, streamer.State);
            // IsInitialized is expected to be true exactly when the state is anything other than
            // NotInitialized.
            Assert.Equal(state != PPDeviceState.NotInitialized, streamer.IsInitialized);
            Assert.Equal(reported is { } r ? new[] { r } : Array.Empty<PressurePadErrorType>(), errors);
        }

        [Fact]
        public void Without_a_pad_on_the_port_the_default_driver_streamer_fails_to_start_into_its_error_state()
        {
            // No calibration file: the embedded default driver; the SDK stand-in finds no pad on the port.
            using var streamer = new PressurePadStreamerBrisaVo(Pad(), Port, new ClockFactory(), driverFile: null);
            var states = new List<PPDeviceState>();
            // StateChanged is handed the list's Add method directly, so every state the streamer
            // reports is recorded in order.
            streamer.StateChanged += states.Add;

            Assert.Throws<MexException>(streamer.Initialize);
            Assert.False(streamer.IsInitialized);

            // Start after a failed Initialize throws the same exception type and leaves the
            // streamer not measuring. Its first recorded state is Error, and a later Read returns
            // an empty result instead of throwing.
            Assert.Throws<MexException>(() => streamer.Start());
            Assert.False(streamer.Measuring);
            Assert.Equal(PPDeviceState.Error, states.First());
            Assert.Empty(streamer.Read());
        }
    }
}
