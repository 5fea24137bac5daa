/*
 * Drives DeviceConnection end to end over a real loopback TCP pair, with the test writing and
 * reading the phone's raw bytes. InitializeAsync connects the two sockets, wraps the desktop side
 * in TcpClientConnection, then calls Start on the DeviceConnection before StartAsync on the
 * transport. DisposeAsync disposes both ends and deletes the temporary output directory. The
 * builders below encode control, preview and file-transfer payloads in big-endian byte by byte, so
 * the tests pin the wire layout. Collect turns an event into a channel that Next reads with a
 * timeout, and TestClock sets the desktop time in microseconds so timestamps and clock-sync
 * numbers are exact.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using MelraLin.Video.MobileCamera;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Protocol;
using MelraLin.Video.MobileCamera.Transport;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.MobileCamera
{
    /// <summary>
    /// The phone link (DeviceConnection over the USB-style TcpClientConnection) on a loopback socket: the
    /// test plays the phone on the other end of 127.0.0.1 with an OS-chosen port. Every frame is
    /// [MessageType][4-byte BE length][payload]; control payloads are serialized ControlMessages.
    /// </summary>
    public sealed class DeviceConnectionTests : IAsyncLifetime
    {
        /// <summary>
        /// Bounds every wait, so a missing frame or event fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Each test instance gets its own temporary directory. It is the connection's output
        /// directory, where file transfers land.
        /// </summary>
        private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("mobilecam-");
        private readonly TestClock _clock = new();
        /// <summary>
        /// Marked null! because xUnit runs InitializeAsync before the test body.
        /// </summary>
        private TcpClient _phone = null!;
        private NetworkStream _phoneStream = null!;
        private DeviceConnection _connection = null!;

        public async Task InitializeAsync()
        {
            // The link logs through the Video logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                _phone = new TcpClient();
                // The accept starts before ConnectAsync, so the incoming connection is picked up.
                // Awaiting it afterwards yields the desktop-side socket.
                var accept = listener.AcceptTcpClientAsync();
                await _phone.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                var desktopSide = await accept;
                _phoneStream = _phone.GetStream();

                // Same order as ConnectivityService.EstablishUsbConnectionAsync.
                var tcp = new TcpClientConnection(desktopSide.GetStream());
                // The connection gets the temporary directory for received files and the test
                // clock for desktop times.
                _connection = new DeviceConnection(tcp, _dir.FullName, _clock);
                _connection.Start();
                await tcp.StartAsync();
            }
            finally
            {
                // Stopping the listener stops accepting; the socket already accepted stays open.
                listener.Stop();
            }
        }

        public Task DisposeAsync()
        {
            _connection.Dispose();
            _phone.Dispose();
            // Deleted recursively, taking any file a transfer wrote with it.
            _dir.Delete(true);
            return Task.CompletedTask;
        }

        // ---- phone side ----

        private static byte[] Frame(byte type, byte[] payload)
        {
            // Five header bytes, the type and an Int32 length, so a 2-byte payload gives a 7-byte
            // frame.
            var frame = new byte[5 + payload.Length];
            frame[0] = type;
            BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), payload.Length);
            payload.CopyTo(frame, 5);
            return frame;
        }

        private static byte[] ControlFrame(ControlMessageType type, object json)
        {
            // A control payload has its own header, the control type byte and a 4-byte big-endian
            // JSON length, so the outer frame length is the JSON length plus 5.
            var body = JsonSerializer.SerializeToUtf8Bytes(json);
            var payload = new byte[5 + body.Length];
            payload[0] = (byte)type;
            BinaryPrimitives.WriteInt32BigEndian(payload.AsSpan(1), body.Length);
            body.CopyTo(payload, 5);
            return Frame(MessageType.Control, payload);
        }

        private static byte[] PreviewFrame(ushort deviceId, ushort sequence, ulong timestamp, ushort frameNumber,
            bool keyframe, byte orientation, byte flags, byte[] data)
        {
            // The 17-byte header holds deviceId at 0, sequence at 2, the 8-byte timestamp at 4,
            // frameNumber at 12, then the keyframe, orientation and flags bytes at 14, 15 and 16;
            // data follows.
            var payload = new byte[17 + data.Length];
            BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(0), deviceId);
            BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(2), sequence);
            BinaryPrimitives.WriteUInt64BigEndian(payload.AsSpan(4), timestamp);
            BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(12), frameNumber);
            payload[14] = keyframe ? (byte)1 : (byte)0;
            payload[15] = orientation;
            payload[16] = flags;
            data.CopyTo(payload, 17);
            return Frame(MessageType.Preview, payload);
        }

        private static byte[] FileChunk(string filename, long fileSize, ClockSyncTimingData clockSync, byte[] data)
        {
            var name = Encoding.UTF8.GetBytes(filename);
            // Layout: a 2-byte name length, the UTF-8 name, an 8-byte file size, 56 bytes of
            // timing (six Int64 values and one double), then the chunk data.
            var payload = new byte[2 + name.Length + 8 + 56 + data.Length];
            var span = payload.AsSpan();
            BinaryPrimitives.WriteUInt16BigEndian(span, (ushort)name.Length);
            name.CopyTo(payload, 2);
            var pos = 2 + name.Length;
            BinaryPrimitives.WriteInt64BigEndian(span[pos..], fileSize);
            pos += 8;
            // The loop order is the wire order of the six Int64 timing fields.
            foreach (var value in new[]
                     {
                         clockSync.Frame0AbsoluteTimeUs, clockSync.TriggerReceivedPhoneTimeUs, clockSync.TriggerDesktopTimeUs,
                         clockSync.PhoneMinusDesktopOffsetUs, clockSync.PtsSystemOffsetUs, clockSync.OffsetUncertaintyUs
                     })
            {
                BinaryPrimitives.WriteInt64BigEndian(span[pos..], value);
                pos += 8;
            }
            BinaryPrimitives.WriteDoubleBigEndian(span[pos..], clockSync.SkewPpm);
            // The data starts after the 8-byte SkewPpm double.
            data.CopyTo(payload, pos + 8);
            return Frame(MessageType.FileTransfer, payload);
        }

        private Task PhoneSendAsync(params byte[][] frames)
            => _phoneStream.WriteAsync(frames.SelectMany(f => f).ToArray()).AsTask();

        /// <summary>Reads one control frame the desktop sent and returns its control type and JSON.</summary>
        private async Task<(ControlMessageType Type, JsonElement Json)> PhoneReadControlAsync()
        {
            var header = new byte[5];
            // ReadExactlyAsync waits for all five header bytes, and WaitAsync applies the test
            // timeout.
            await _phoneStream.ReadExactlyAsync(header).AsTask().WaitAsync(Timeout);
            Assert.Equal(MessageType.Control, header[0]);
            var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(1))];
            await _phoneStream.ReadExactlyAsync(payload).AsTask().WaitAsync(Timeout);
            // The inner JSON length must equal the payload length minus the inner 5-byte header.
            Assert.Equal(payload.Length - 5, BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(1)));
            using var doc = JsonDocument.Parse(payload.AsMemory(5));
            // Clone keeps the element usable after the using disposes the JsonDocument.
            return ((ControlMessageType)payload[0], doc.RootElement.Clone());
        }

        private static async Task<T> Next<T>(ChannelReader<T> reader) => await reader.ReadAsync().AsTask().WaitAsync(Timeout);

        private static Channel<T> Collect<T>(Action<EventHandler<T>> subscribe)
        {
            // Each raised event's argument is queued in an unbounded channel, so the test can
            // await events raised on the connection's reading side in order.
            var channel = Channel.CreateUnbounded<T>();
            subscribe((_, e) => channel.Writer.TryWrite(e));
            return channel;
        }

        // ---- desktop -> phone ----

        [Fact]
        public async Task Sends_are_control_frames_whose_json_names_the_command_and_desktop_times_come_from_the_clock()
        {
            // With a fixed clock, every desktop time the connection stamps on a message is
            // 7,000,000.
            _clock.Us = 7_000_000;

            await _connection.SendCommandAsync(CommandType.StartPreview, "hq");
            var (type, json) = await PhoneReadControlAsync();
            Assert.Equal(ControlMessageType.Command, type);
            Assert.Equal("startPreview", json.GetProperty("command").GetString());
            Assert.Equal("hq", json.GetProperty("parameter").GetString());

            await _connection.SendPingAsync();
            (type, json) = await PhoneReadControlAsync();
            Assert.Equal("ping", json.GetProperty("command").GetString());
            // The ping's t1 is the clock's microsecond value at send time.
            Assert.Equal(7_000_000, json.GetProperty("t1").GetInt64());

            await _connection.SendTriggerAsync("s1", null);
            (_, json) = await PhoneReadControlAsync();
            Assert.Equal("trigger", json.GetProperty("command").GetString());
            Assert.Equal(7_000_000, json.GetProperty("triggerDesktopTimeUs").GetInt64());

            await _connection.SendTriggerAsync("s1", 42);
            (_, json) = await PhoneReadControlAsync();
            // An explicit trigger time is sent as given; null falls back to the clock, as the
            // previous trigger shows.
            Assert.Equal(42, json.GetProperty("triggerDesktopTimeUs").GetInt64());

            await _connection.SendStartRecordingAsync("s2");
            (_, json) = await PhoneReadControlAsync();
            Assert.Equal("startRecording", json.GetProperty("command").GetString());
            Assert.Equal("s2", json.GetProperty("sessionId").GetString());
            Assert.Equal(7_000_000, json.GetProperty("startDesktopTimeUs").GetInt64());

            Assert.Null(_connection.NegotiatedCodec);
            await _connection.SendSelectCodecAsync("h265");
            (_, json) = await PhoneReadControlAsync();
            Assert.Equal("selectCodec", json.GetProperty("command").GetString());
            // NegotiatedCodec is set by sending selectCodec; before that it is null.
            Assert.Equal("h265", _connection.NegotiatedCodec);

            await _connection.SendPairingCodeRequiredAsync("phone-A");
            (type, json) = await PhoneReadControlAsync();
            // This message goes out as a PairingResponse control type, not as a Command.
            Assert.Equal(ControlMessageType.PairingResponse, type);
            Assert.Equal("pairingCodeRequired", json.GetProperty("command").GetString());

            await _connection.SendPairingResponseAsync(false, 0, "no");
            (_, json) = await PhoneReadControlAsync();
            Assert.Equal("pairingRejected", json.GetProperty("command").GetString());
            // A false response is sent as "pairingRejected" with the reason text.
            Assert.Equal("no", json.GetProperty("rejectionReason").GetString());
        }

        [Fact]
        public async Task A_sent_command_reads_back_as_the_same_command()
        {
            await _connection.SendCommandAsync(CommandType.StartRecording, "hq");
            var (type, json) = await PhoneReadControlAsync();

            // Rebuilds the input ControlMessage.Deserialize takes here: the control type byte
            // followed directly by the JSON, with no inner length.
            var message = ControlMessage.Deserialize([(byte)type, .. JsonSerializer.SerializeToUtf8Bytes(json)]);

            var command = Assert.IsType<CommandMessage>(message);
            Assert.Equal(CommandType.StartRecording, command.Command);
            Assert.Equal("hq", command.Parameter);
        }

        // ---- phone -> desktop ----

        [Fact]
        public async Task Status_names_the_device_and_raises_info_and_ring_buffer_changes_only_when_they_change()
        {
            // All collectors are subscribed before anything is sent, so no event is missed.
            var statuses = Collect<StatusMessage>(h => _connection.StatusReceived += h);
            var ring = Collect<bool>(h => _connection.RingBufferReadyChanged += h);
            var info = Collect<(string DeviceName, string DeviceModel)>(h => _connection.DeviceInfoUpdated += h);
            object Status(bool ringReady) => new
            {
                deviceId = "phone-A", deviceName = "Pat's phone", deviceModel = "iPhone15,2", state = "recording",
                ringBufferReady = ringReady, batteryLevel = 0.5, supportedCodecs = new[] { "h264", "h265" }
            };

            await PhoneSendAsync(ControlFrame(ControlMessageType.Status, Status(true)));
            var status = await Next(statuses.Reader);
            Assert.True(status.IsRecording);
            Assert.Equal(new[] { "h264", "h265" }, status.SupportedCodecs);
            Assert.True(await Next(ring.Reader));
            // The first status raises all three events, sets DeviceId from the payload, and the
            // link reports USB because it runs over TcpClientConnection.
            Assert.Equal(("Pat's phone", "iPhone15,2"), await Next(info.Reader));
            Assert.Equal("phone-A", _connection.DeviceId);
            Assert.Equal(ConnectionType.USB, _connection.ConnectionType);

            // Same status again, then ringBufferReady false: two status events, but only the false
            // change reaches the ring channel.
            await PhoneSendAsync(ControlFrame(ControlMessageType.Status, Status(true)), ControlFrame(ControlMessageType.Status, Status(false)));
            await Next(statuses.Reader);
            await Next(statuses.Reader);
            Assert.False(await Next(ring.Reader));
            // Both statuses have been handled by now, so empty channels mean the repeated status
            // raised no ring or info event.
            Assert.False(ring.Reader.TryRead(out _));
            Assert.False(info.Reader.TryRead(out _));
        }

        [Fact]
        public async Task Pairing_request_sets_the_identity_the_service_pairs_with()
        {
            var requests = Collect<PairingRequestMessage>(h => _connection.PairingRequestReceived += h);

            await PhoneSendAsync(ControlFrame(ControlMessageType.PairingRequest,
                new { deviceId = "phone-B", deviceName = "Lab phone", deviceModel = "Pixel 8", pairingCode = "12345" }));

            var request = await Next(requests.Reader);
            Assert.Equal("12345", request.PairingCode);
            // The connection takes its identity from the pairing request itself.
            Assert.Equal(("phone-B", "Lab phone", "Pixel 8"), (_connection.DeviceId, _connection.DeviceName, _connection.DeviceModel));
        }

        [Fact]
        public async Task Preview_frame_fields_are_read_in_declaration_order_and_the_first_frame_names_an_unnamed_link()
        {
            var frames = Collect<EncodedVideoFrame>(h => _connection.FrameReceived += h);
            var firsts = Collect<string>(h => _connection.FirstFrameReceived += h);

            // Every field gets a distinct value, so a shifted offset or wrong byte order fails an
            // assertion.
            await PhoneSendAsync(
                PreviewFrame(7, 0x0102, 0x0102030405060708, 9, true, 3, VideoFrameFlags.IsHevc, [0xAA, 0xBB]),
                PreviewFrame(7, 0x0103, 5, 10, false, 0, 0, [0xCC]));

            var frame = await Next(frames.Reader);
            Assert.Equal((ushort)7, frame.DeviceId);
            Assert.Equal((ushort)0x0102, frame.Sequence);
            Assert.Equal(0x0102030405060708UL, frame.Timestamp);
            Assert.Equal((ushort)9, frame.FrameNumber);
            Assert.True(frame.IsKeyframe);
            Assert.Equal(3, frame.Orientation);
            Assert.NotEqual(0, frame.Flags & VideoFrameFlags.IsHevc);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, frame.Data);
            // The link had no DeviceId, so the first frame raises FirstFrameReceived with the
            // decimal device id "7", which then becomes DeviceId.
            Assert.Equal("7", await Next(firsts.Reader));
            Assert.Equal("7", _connection.DeviceId);

            var second = await Next(frames.Reader);
            Assert.False(second.IsKeyframe);
            Assert.Equal(new byte[] { 0xCC }, second.Data);
            // FirstFrameReceived is raised only for the first frame, not for the second.
            Assert.False(firsts.Reader.TryRead(out _));
        }

        [Fact]
        public async Task Malformed_and_unknown_frames_are_skipped_and_reading_goes_on()
        {
            var statuses = Collect<StatusMessage>(h => _connection.StatusReceived += h);
            var frames = Collect<EncodedVideoFrame>(h => _connection.FrameReceived += h);
            // Disconnected is subscribed through a lambda because its handler type differs from
            // EventHandler<EventArgs>.
            var disconnects = Collect<EventArgs>(h => _connection.Disconnected += (s, e) => h(s, e));

            // Three bad frames precede a valid status in one stream; receiving the status shows
            // the reader stayed aligned on frame boundaries.
            await PhoneSendAsync(
                Frame(0x7F, [1, 2, 3]),                                        // unknown frame type
                Frame(MessageType.Preview, new byte[10]),                      // shorter than the 17-byte header
                Frame(MessageType.Control, [(byte)ControlMessageType.Status]), // control payload without its length
                ControlFrame(ControlMessageType.Status, new { deviceId = "phone-C" }));

            Assert.Equal("phone-C", (await Next(statuses.Reader)).DeviceId);
            Assert.False(frames.Reader.TryRead(out _));
            // No preview frame was produced from the short payload, and the bad input did not end
            // the link.
            Assert.False(disconnects.Reader.TryRead(out _));
        }

        [Fact]
        public async Task Ping_reply_feeds_the_clock_filter_and_audio_triggers_are_moved_to_the_desktop_clock()
        {
            var syncs = Collect<(long OffsetMs, long RttMs)>(h => _connection.TimeSyncUpdated += h);
            var triggers = Collect<AudioTriggerEventArgs>(h => _connection.AudioTriggerReceived += h);
            var levels = Collect<AudioLevelEventArgs>(h => _connection.AudioLevelReceived += h);

            _clock.Us = 1_000_000;
            await _connection.SendPingAsync();
            var (_, ping) = await PhoneReadControlAsync();
            var t1 = ping.GetProperty("t1").GetInt64();
            // Phone clock 100 ms ahead, 2 ms each way, 0.5 ms spent on the phone.
            var t2 = t1 + 2_000 + 100_000;
            var t3 = t2 + 500;
            // The clock is moved before the pong arrives, so the desktop reads t4 on receipt.
            _clock.Us = t1 + 4_500;
            await PhoneSendAsync(ControlFrame(ControlMessageType.Event, new { @event = "pong", t1, t2, t3 }));

            Assert.Equal((100L, 4L), await Next(syncs.Reader));
            Assert.Equal(100, _connection.ClockOffsetMs);
            Assert.Equal(4, _connection.RoundTripMs);

            // The phone's trigger time 5,000 ms minus the 100 ms offset gives 4,900 ms on the
            // desktop clock.
            await PhoneSendAsync(
                ControlFrame(ControlMessageType.Event, new { @event = "audioTrigger", deviceId = "phone-A", level = 0.8, triggerTimestamp = 5_000L, timestamp = 5_001L }),
                ControlFrame(ControlMessageType.Event, new { @event = "audioLevelUpdate", deviceId = "phone-A", level = 0.25, timestamp = 5_002L }));

            var trigger = await Next(triggers.Reader);
            Assert.Equal("phone-A", trigger.DeviceId);
            Assert.Equal(0.8, trigger.Level);
            Assert.Equal(TimeSpan.FromMilliseconds(4_900), trigger.TriggerTimeQpc);
            Assert.Equal(0.25, (await Next(levels.Reader)).Level);
        }

        [Fact]
        public async Task File_chunks_are_assembled_in_the_output_directory_and_completion_carries_the_last_timing()
        {
            var progress = Collect<FileTransferProgressEventArgs>(h => _connection.FileTransferProgress += h);
            var complete = Collect<FileTransferCompleteEventArgs>(h => _connection.FileTransferComplete += h);
            var timing = new ClockSyncTimingData(11, 12, 13, 14, 15, 16, 1.5);

            // The "../" is stripped, so the file lands inside the output directory. The first
            // chunk carries empty timing and the second the real one.
            await PhoneSendAsync(
                FileChunk("../clip.mov", 6, new ClockSyncTimingData(), [1, 2, 3]),
                FileChunk("../clip.mov", 6, timing, [4, 5, 6]));

            // Progress is bytes received over file size: 3 of 6 gives 0.5, then 6 of 6 gives 1.0.
            Assert.Equal(0.5, (await Next(progress.Reader)).Progress);
            Assert.Equal(1.0, (await Next(progress.Reader)).Progress);
            var done = await Next(complete.Reader);
            Assert.Equal(Path.Combine(_dir.FullName, "clip.mov"), done.FilePath);
            Assert.Equal(6, done.FileSize);
            // Completion carries the timing from the last chunk, not the empty one from the first.
            Assert.Equal(timing, done.ClockSync);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, File.ReadAllBytes(done.FilePath));
        }

        [Fact]
        public async Task A_file_cut_off_by_the_link_ending_is_reported_incomplete()
        {
            var failed = Collect<FileTransferFailedEventArgs>(h => _connection.FileTransferFailed += h);
            var disconnects = Collect<EventArgs>(h => _connection.Disconnected += (s, e) => h(s, e));

            // Only 3 of the declared 100 bytes arrive before the phone ends its sending side.
            await PhoneSendAsync(FileChunk("swing.mov", 100, new ClockSyncTimingData(), [1, 2, 3]));
            _phone.Client.Shutdown(SocketShutdown.Send);

            // The transfer failure is reported, and Disconnected is still raised after it.
            Assert.Equal("incomplete", (await Next(failed.Reader)).Code);
            await Next(disconnects.Reader);
        }

        [Theory]
        [InlineData(false, true)]  // phone closes between frames
        [InlineData(true, false)]  // link ends inside a frame header
        public async Task Link_end_raises_Disconnected_once_and_only_a_clean_end_counts_as_intentional(bool midFrame, bool intentional)
        {
            var disconnects = Collect<EventArgs>(h => _connection.Disconnected += (s, e) => h(s, e));

            if (midFrame)
                await PhoneSendAsync([MessageType.Control, 0x00]);
            // Shutdown(Send) signals end of stream to the desktop while the socket stays open.
            _phone.Client.Shutdown(SocketShutdown.Send);

            await Next(disconnects.Reader);
            Assert.Equal(intentional, _connection.WasIntentionalDisconnect);
            // NotifyClosed after the link has already ended must not raise Disconnected a second
            // time.
            _connection.NotifyClosed();
            Assert.False(disconnects.Reader.TryRead(out _));
        }

        /// <summary>
        /// A settable clock: Us is microseconds, and GetTimeSpan multiplies by 10 because a tick is
        /// 100 ns, so 7,000,000 µs reads as 7 s.
        /// </summary>
        private sealed class TestClock : IPrecisionClock
        {
            public long Us { get; set; }
            public ClockEpoch Epoch => ClockEpoch.Uptime;
            public TimeSpan GetTimeSpan() => TimeSpan.FromTicks(Us * 10);
            public void Dispose() { }
        }
    }
}
