/*
 * Tests the MeX mat protocol end to end against a simulated mat. Each test starts a SimulatedMat,
 * which opens a pseudo-terminal and gives the slave device name as the port that BrisaVoReader or
 * SerialPortUtils opens. A background thread on the master side splits incoming bytes into
 * commands and logs each one. It answers every single-space request with _framesPerRequest frames
 * whose values come from sensor position. Tests can therefore check both the command sequence and
 * the decoded values. Every test passes a 4 by 3 size to the Settings helper.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MeXCore;
using Xunit;

namespace MotionCatalyst.Tests.MeXCoreParts
{
    /// <summary>
    /// The MeX serial protocol of BrisaVoReader and SerialPortUtils, driven against a simulated mat
    /// on a Linux pseudo-terminal: "N&lt;n&gt;\n" sets the frames sent per request, "D&lt;d&gt;\n" the
    /// delay, and a space requests frames, answered as raw little-endian 16-bit sensors with no
    /// header or checksum.
    /// </summary>
    // The simulated pad answers within the device's own read timeouts: these run apart from the other tests, so CPU load cannot starve them.
    [Collection("SerialPorts")]
    public class BrisaVoSerialProtocolTests
    {
        [Fact]
        public void Recording_sends_the_settings_then_one_request_per_frame_and_decodes_the_replies()
        {
            // The mat and the reader agree on a 4 by 3 frame, so each request is answered with 4 *
            // 3 * 2 = 24 bytes.
            using var mat = new SimulatedMat(4, 3);
            var reader = new BrisaVoReader("mat", Settings(mat.PortName, 4, 3));
            // Set before recording starts; it shows up below as the "D20" command.
            reader.Settings.Delay = 20;
            SessionData session = reader.createSession();

            reader.recordSession();
            // Frames are stored by the reader's recording thread, so the test polls the session
            // for up to 5 s instead of reading it at once.
            Assert.True(SpinWait.SpinUntil(() => session.FramesCount >= 2, 5000));
            reader.stopRecording();

            // Settings come first as newline-terminated lines, with N1 asking for one frame per
            // request. Each request is logged as a bare space. The slice throws if fewer than five
            // commands were logged.
            Assert.Equal(new[] { "N1", "D20", " ", " ", " " }, mat.Commands[..5]);
            Frame frame = session.getFrame(0);
            Assert.False(frame.IsServiceFrame);
            // The mat sends sensor (row, column) as 0x0100 + 16 * row + column.
            Assert.Equal(0x0100, frame.getData(0, 0));
            // Traced: row 2, column 3 gives 0x0100 + 32 + 3 = 0x0123, sent as byte 0x23 followed
            // by 0x01.
            Assert.Equal(0x0100 + 16 * 2 + 3, frame.getData(2, 3));
            Assert.Null(reader.RaisedException);
        }

        [Fact]
        public void A_reply_shorter_than_a_frame_gives_a_service_frame()
        {
            // A replyLength of 10 cuts the 24-byte reply, so the reader gets less than one frame's
            // worth of bytes.
            using var mat = new SimulatedMat(4, 3, replyLength: 10);
            var reader = new BrisaVoReader("mat", Settings(mat.PortName, 4, 3));
            SessionData session = reader.createSession();

            reader.recordSession();
            Assert.True(SpinWait.SpinUntil(() => session.FramesCount >= 1, 5000));
            reader.stopRecording();

            Frame frame = session.getFrame(0);
            Assert.True(frame.IsServiceFrame);
            Assert.Equal(0, frame.getMaxValue());
            Assert.Null(reader.RaisedException);
        }

        /// <summary>
        /// The probe expects 24 bytes. A 3-row mat sends exactly that, a 4-row mat sends 32 (too
        /// many) and a 2-row mat sends 16 (too few).
        /// </summary>
        [Theory]
        [InlineData(3, true)]
        [InlineData(4, false)]
        [InlineData(2, false)]
        public void A_mat_is_attached_only_if_one_request_brings_exactly_one_frame(int matRows, bool expected)
        {
            using var mat = new SimulatedMat(4, matRows);
            var settings = Settings(mat.PortName, 4, 3);

            Assert.Equal(expected, SerialPortUtils.checkMexAttached(settings));
            Assert.Equal(4 * 3 * 2, settings.BytesInFrame);
            // The mat parses the four-digit count "0001" as 1 frame per request.
            Assert.Equal(new[] { "N0001", " ", " " }, mat.Commands);
        }

        private static BrisaVoSettings Settings(string port, int width, int height)
        {
            var settings = new BrisaVoSettings();
            settings.PortName = port;
            settings.DeviceSize = new Size(width, height);
            settings.FrameSize = new Size(width, height);
            settings.ReadPeriod = 10;
            return settings;
        }

        /// <summary>
        /// The mat side of a Linux pseudo-terminal; the reader opens the slave as its port.
        /// </summary>
        private sealed class SimulatedMat : IDisposable
        {
            private readonly int _master;
            private readonly int _width;
            private readonly int _height;
            private readonly int _replyLength;
            private readonly Thread _thread;
            /// <summary>
            /// Volatile, so the background loop sees the stop request from Dispose.
            /// </summary>
            private volatile bool _stop;
            /// <summary>
            /// Holds received bytes that are not yet parsed. Only the background thread touches it,
            /// so it has no lock.
            /// </summary>
            private readonly StringBuilder _pending = new StringBuilder();
            private int _framesPerRequest = 1;
            /// <summary>
            /// Holds every parsed command in arrival order. It is locked because the test thread
            /// reads it through Commands while the background thread appends to it.
            /// </summary>
            private readonly List<string> _commands = new List<string>();

            /// <summary>
            /// A replyLength of -1 sends full frames. Any other value must not exceed the full
            /// reply length, because Frames cuts the reply with GetRange.
            /// </summary>
            public SimulatedMat(int width, int height, int replyLength = -1)
            {
                _width = width;
                _height = height;
                _replyLength = replyLength;
                // grantpt and unlockpt must both succeed before the reader can open the slave
                // side.
                _master = posix_openpt(2 | 0x100);
                if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                    throw new InvalidOperationException("No pseudo-terminal available.");
                // ptsname gives the slave device path, which becomes the serial port name.
                PortName = Marshal.PtrToStringAnsi(ptsname(_master));
                _thread = new Thread(Run) { IsBackground = true };
                _thread.Start();
            }

            public string PortName { get; }

            public string[] Commands
            {
                // Returns a copy taken under the lock, so a comparison is not disturbed by later
                // appends.
                get { lock (_commands) return _commands.ToArray(); }
            }

            private void Run()
            {
                var buffer = new byte[256];
                var fds = new PollFd[] { new PollFd { fd = _master, events = 1 } };
                while (!_stop)
                {
                    // The 50 ms timeout lets the loop notice _stop. A read happens only when the
                    // event bit requested in events is set in revents.
                    if (poll(fds, 1, 50) <= 0 || (fds[0].revents & 1) == 0)
                    {
                        if ((fds[0].revents & 0x18) != 0)
                            Thread.Sleep(20); // slave not open (yet or any more)
                        continue;
                    }
                    int n = (int)read(_master, buffer, (IntPtr)buffer.Length);
                    if (n <= 0)
                        continue;
                    // A command can be split across reads, so bytes are added to the buffer and
                    // parsed from the accumulated text.
                    _pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    Handle();
                }
            }

            private void Handle()
            {
                // Each branch either removes at least one character or returns, so the loop always
                // ends.
                while (_pending.Length > 0)
                {
                    string text = _pending.ToString();
                    // A space is a complete request by itself and is answered before any later
                    // text is parsed.
                    if (text[0] == ' ')
                    {
                        Consume(" ", 1);
                        Write(Frames());
                    }
                    else if (text.Contains('\n'))
                    {
                        // A newline-terminated line is one setting. Only N changes the mat's
                        // behaviour; other lines, such as D, are only logged.
                        string line = text.Substring(0, text.IndexOf('\n'));
                        Consume(line, line.Length + 1);
                        if (line.StartsWith("N"))
                            _framesPerRequest = int.Parse(line.Substring(1));
                    }
                    else if (char.IsUpper(text[0]))
                    {
                        return; // wait for the rest of the command
                    }
                    else
                    {
                        // Any other character with no newline after it is dropped one at a time.
                        _pending.Remove(0, 1);
                    }
                }
            }

            /// <summary>
            /// For a line, the length includes its newline, so the newline is removed together with
            /// the command.
            /// </summary>
            private void Consume(string command, int length)
            {
                lock (_commands)
                    _commands.Add(command);
                _pending.Remove(0, length);
            }

            private byte[] Frames()
            {
                var bytes = new List<byte>();
                // k starts at 1, so each further frame in one reply is offset by another 0x0100
                // and the frames stay distinguishable.
                for (int k = 1; k <= _framesPerRequest; k++)
                {
                    for (int row = 0; row < _height; row++)
                    {
                        for (int col = 0; col < _width; col++)
                        {
                            int value = 0x0100 * k + 16 * row + col;
                            // The low byte comes first, which is the little-endian order the
                            // reader decodes.
                            bytes.Add((byte)value);
                            bytes.Add((byte)(value >> 8));
                        }
                    }
                }
                return _replyLength >= 0 ? bytes.GetRange(0, _replyLength).ToArray() : bytes.ToArray();
            }

            private void Write(byte[] data)
            {
                int offset = 0;
                while (offset < data.Length)
                {
                    // The remaining bytes are copied to a fresh array because the write import
                    // always starts at element 0; this is how partial writes are resumed.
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
                // Stop, then join, then close: closing first would let the loop poll or read a
                // descriptor that is already closed.
                _stop = true;
                _thread.Join();
                close(_master);
            }

            /// <summary>
            /// Laid out like C's pollfd struct: an int descriptor followed by two shorts.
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
