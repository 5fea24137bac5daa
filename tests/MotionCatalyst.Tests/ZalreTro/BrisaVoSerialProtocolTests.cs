/*
 * Tests BrisaVoDevice against a simulated pad on a Linux pseudo-terminal: the device opens the
 * slave side as its serial port, while a background thread on the master side reads commands,
 * records them and writes replies. The tests check how the version reply sets the device version
 * and serial number, which commands initialize sends, how sensel bytes become a frame, and that
 * acquisition recovers from a cut-short reply. Each pad is disposed so its thread stops before the
 * master is closed.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using ZalreTro;

namespace MotionCatalyst.Tests.ZalreTro
{
    /// <summary>
    /// The BrisaVo serial protocol, driven against a simulated pad on a pseudo-terminal:
    /// "script ver" is answered with the version/serial text, "HI" with one request's frames
    /// (FRAMERATE n frames of width*height little-endian 16-bit sensels).
    /// </summary>
    // The simulated pad answers within the device's own read timeouts: these run apart from the other tests, so CPU load cannot starve them.
    [Collection("SerialPorts")]
    public class BrisaVoSerialProtocolTests
    {
        /// <summary>
        /// Ver 4 selects MeX64V4, while both Ver 3 and Ver 2 select MeX32V3; in every case the
        /// serial number 123 is expected from the reply's 01230.
        /// </summary>
        [Theory]
        [InlineData("BrisaVo Ver 4 Rev A #SN: 01230\r\n", BrisaVoDeviceVersion.MeX64V4)]
        [InlineData("BrisaVo Ver 3 Rev A #SN: 01230\r\n", BrisaVoDeviceVersion.MeX32V3)]
        [InlineData("BrisaVo Ver 2 Rev C #SN: 01230\r\n", BrisaVoDeviceVersion.MeX32V3)]
        public void Version_reply_selects_the_device_version(string reply, BrisaVoDeviceVersion expected)
        {
            using var pad = new SimulatedPad(reply, 4, 3);
            var device = new BrisaVoDevice(new BrisaVoSettings(pad.PortName, new Size(4, 3), 2) { ReadingMode = MexReadingMode.SingleFrame });

            Assert.Equal(0, device.initialize());
            Assert.Equal(expected, device.DeviceVersion);
            Assert.Equal("123", device.SerialNumber);
            device.disconnect();
        }

        [Fact]
        public void Serial_number_is_read_from_the_version_reply()
        {
            using var pad = new SimulatedPad("BrisaVo Ver 3 Rev A #SN: 04500\r\n", 4, 3);

            // Together with 01230 giving 123 above, 04500 giving 45 shows zeros dropped at both
            // ends of the number.
            Assert.Equal("45", BrisaVoDevice.GetSerialNumber(pad.PortName, 200));
        }

        [Fact]
        public void Initialize_sends_the_settings_and_a_test_capture()
        {
            using var pad = new SimulatedPad("BrisaVo Ver 3 Rev A #SN: 01230\r\n", 4, 3);
            var settings = new BrisaVoSettings(pad.PortName, new Size(4, 3), 2) { ReadingMode = MexReadingMode.SingleFrame, Delay = 12, Gain = 90, FramesPerRequest = 2 };
            var device = new BrisaVoDevice(settings);

            Assert.Equal(0, device.initialize());
            device.disconnect();

            // The test capture HI is sent at FRAMERATE 1, and only after it is the configured
            // FramesPerRequest of 2 set.
            Assert.Equal(new[] { "script ver", "SAMPLEDELAY 12", "ADCMULT 90", "FRAMERATE 1", "HI", "FRAMERATE 2" }, pad.Commands);
        }

        [Fact]
        public void Single_frame_read_decodes_little_endian_sensels_of_the_last_frame()
        {
            using var pad = new SimulatedPad("BrisaVo Ver 3 Rev A #SN: 01230\r\n", 4, 3);
            // Two frames per request, so each HI reply carries frames 1 and 2 and the read must
            // keep the second.
            var device = new BrisaVoDevice(new BrisaVoSettings(pad.PortName, new Size(4, 3), 2) { ReadingMode = MexReadingMode.SingleFrame, FramesPerRequest = 2 });
            Assert.Equal(0, device.initialize());

            IDataFrame frame = device.readOne();
            device.disconnect();

            Assert.NotNull(frame);
            Assert.Equal(4, frame.Width);
            Assert.Equal(3, frame.Height);
            // The pad sends frame k (1, 2) with sensel (x, y) = 0x0100 * k + 16 * y + x, and the
            // first sensel of each frame with the start-of-frame mark 0xF000 set, which is cleared.
            Assert.Equal(0x0200, frame.getData(0, 0));
            // The pad sent 0xF200 at (0, 0) of frame 2, so the 0x0200 above shows the mark
            // cleared; (3, 0) is 0x0200 + 3 = 0x0203.
            Assert.Equal(0x0200 + 3, frame.getData(3, 0));
            // Row 2 adds 16 * 2 and column 1 adds 1: 0x0221.
            Assert.Equal(0x0200 + 16 * 2 + 1, frame.getData(1, 2));
        }

        [Fact]
        public void Acquisition_requests_again_after_a_short_reply()
        {
            // HI 1 is initialize's test capture; the reply to HI 2, the first of the acquisition, is
            // cut short.
            using var pad = new SimulatedPad("BrisaVo Ver 3 Rev A #SN: 01230\r\n", 4, 3) { ShortReplyTo = 2 };
            // For a 4 by 3 pad at two frames per request, a full reply is 48 bytes and the
            // cut-short one 24.
            var device = new BrisaVoDevice(new BrisaVoSettings(pad.PortName, new Size(4, 3), 2) { ReadingMode = MexReadingMode.SingleFrame, FramesPerRequest = 2 });
            Assert.Equal(0, device.initialize());

            device.start();
            // Waits up to 100 times 20 ms for the first buffered frame.
            for (int i = 0; i < 100 && device.bufferCount() == 0; i++)
                Thread.Sleep(20);
            int buffered = device.bufferCount();
            device.stop();
            device.disconnect();

            Assert.Equal(1, buffered);
        }

        /// <summary>
        /// The pad side of a Linux pseudo-terminal; the device opens the slave as its port.
        /// </summary>
        private sealed class SimulatedPad : IDisposable
        {
            private readonly int _master;
            private readonly string _versionReply;
            private readonly int _width;
            private readonly int _height;
            private readonly Thread _thread;
            /// <summary>
            /// Set by Dispose on the test thread and read by the pad thread, hence volatile.
            /// </summary>
            private volatile bool _stop;
            /// <summary>
            /// Received text not yet matched to a command; only the pad thread touches it.
            /// </summary>
            private readonly StringBuilder _pending = new StringBuilder();
            /// <summary>
            /// Set by each FRAMERATE command and used as the frame count of every HI reply.
            /// </summary>
            private int _framesPerRequest = 1;
            /// <summary>
            /// Written by the pad thread and read by the test through Commands, so both lock on it.
            /// </summary>
            private readonly List<string> _commands = new List<string>();
            private int _captures;

            public SimulatedPad(string versionReply, int width, int height)
            {
                _versionReply = versionReply;
                _width = width;
                _height = height;
                // Any failure here or in grantpt or unlockpt leaves no usable pseudo-terminal.
                _master = posix_openpt(2 | 0x100);
                if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                    throw new InvalidOperationException("No pseudo-terminal available.");
                // ptsname gives the slave device path that the device opens as its port.
                PortName = Marshal.PtrToStringAnsi(ptsname(_master));
                _thread = new Thread(Run) { IsBackground = true };
                _thread.Start();
            }

            public string PortName { get; }

            /// <summary>
            /// The HI request (counted from 1) answered with only half its frames' bytes.
            /// </summary>
            public int ShortReplyTo { get; set; }

            public string[] Commands
            {
                // A copy taken under the lock, so the test can read it while the pad thread keeps
                // appending.
                get { lock (_commands) return _commands.ToArray(); }
            }

            private void Run()
            {
                var buffer = new byte[256];
                var fds = new PollFd[] { new PollFd { fd = _master, events = 1 } };
                while (!_stop)
                {
                    // The 50 ms poll timeout lets the loop see _stop regularly; it reads only when
                    // poll returns a positive count and reports the bit requested in events.
                    if (poll(fds, 1, 50) <= 0 || (fds[0].revents & 1) == 0)
                    {
                        if ((fds[0].revents & 0x18) != 0)
                            Thread.Sleep(20); // slave not open (yet or any more)
                        continue;
                    }
                    int n = (int)read(_master, buffer, (IntPtr)buffer.Length);
                    if (n <= 0)
                        continue;
                    // Text accumulates across reads because a command can arrive split over
                    // several of them.
                    _pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    Handle();
                }
            }

            private void Handle()
            {
                // Handles every complete command in the buffer and returns when only the start of
                // one is left.
                while (_pending.Length > 0)
                {
                    string text = _pending.ToString();
                    if (text.StartsWith("script ver"))
                    {
                        // Only the ten command characters are consumed; anything after them is
                        // parsed on the next pass.
                        Consume("script ver", 10);
                        Write(Encoding.ASCII.GetBytes(_versionReply));
                    }
                    else if (text.StartsWith("HI"))
                    {
                        Consume("HI", 2);
                        byte[] frames = Frames();
                        // _captures is incremented before the compare, so counting starts at 1 and
                        // the default ShortReplyTo of 0 never matches; the matching request gets
                        // only the first half of its bytes.
                        Write(++_captures == ShortReplyTo ? frames[..(frames.Length / 2)] : frames);
                    }
                    else if (text.Contains('\n'))
                    {
                        // Any other command runs to a newline; the whole line is recorded, and
                        // FRAMERATE also sets the frames per reply.
                        string line = text.Substring(0, text.IndexOf('\n'));
                        Consume(line, line.Length + 1);
                        if (line.StartsWith("FRAMERATE "))
                            _framesPerRequest = int.Parse(line.Substring(10));
                    }
                    else if ("script ver".StartsWith(text) || "HI".StartsWith(text) || char.IsUpper(text[0]))
                    {
                        return; // wait for the rest of the command
                    }
                    else
                    {
                        // Any other leading character is dropped one at a time until a command can
                        // be recognised.
                        _pending.Remove(0, 1);
                    }
                }
            }

            private void Consume(string command, int length)
            {
                lock (_commands)
                    _commands.Add(command);
                // For line commands the length includes the newline after the recorded text.
                _pending.Remove(0, length);
            }

            private byte[] Frames()
            {
                var bytes = new List<byte>();
                for (int k = 1; k <= _framesPerRequest; k++)
                {
                    for (int y = 0; y < _height; y++)
                    {
                        for (int x = 0; x < _width; x++)
                        {
                            // For example frame 2, row 1, column 3 gives 0x0200 + 16 + 3 = 0x0213.
                            int value = 0x0100 * k + 16 * y + x;
                            if (x == 0 && y == 0)
                                value |= 0xF000;
                            // Low byte first, then high byte: each sensel is little-endian 16-bit.
                            bytes.Add((byte)value);
                            bytes.Add((byte)(value >> 8));
                        }
                    }
                }
                return bytes.ToArray();
            }

            private void Write(byte[] data)
            {
                int offset = 0;
                while (offset < data.Length)
                {
                    // write takes its buffer from the start, so the unsent tail is copied into a
                    // fresh array on each pass; a partial write loops again, and a return of zero
                    // or less ends the write.
                    var chunk = new byte[data.Length - offset];
                    Array.Copy(data, offset, chunk, 0, chunk.Length);
                    int n = (int)write(_master, chunk, (IntPtr)chunk.Length);
                    if (n <= 0)
                        return;
                    offset += n;
                }
            }

            public void Dispose()
            {
                _stop = true;
                // Once _stop is set, the loop ends within about one poll timeout plus any command
                // in progress, and only then is the master closed.
                _thread.Join();
                close(_master);
            }

            /// <summary>
            /// Sequential layout so the struct matches C's pollfd: an int descriptor, then two
            /// shorts.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct PollFd
            {
                public int fd;
                public short events;
                public short revents;
            }

            [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
            [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
            [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
            [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
            [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
            [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        }
    }
}
