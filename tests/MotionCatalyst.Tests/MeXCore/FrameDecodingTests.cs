using MeXCore;
using Xunit;

namespace MotionCatalyst.Tests.MeXCoreParts
{
    /// <summary>
    /// Decoding of a mat's reply bytes into a frame, as the BrisaVo reader does it: sensors row by
    /// row from the frame's byte offset, BytesPerSensor bytes each, least significant byte first.
    /// </summary>
    public class FrameDecodingTests
    {
        [Theory]
        [InlineData(true, new[] { 0x1234, 0x0002, 0x0FFF, 0x0100 })]
        [InlineData(false, new[] { 0x3412, 0x0200, 0xFF0F, 0x0001 })]
        public void Two_byte_sensors_are_decoded_in_the_given_byte_order(bool littleEndian, int[] expected)
        {
            byte[] reply = { 0x34, 0x12, 0x02, 0x00, 0xFF, 0x0F, 0x00, 0x01 };

            var frame = new Frame(2, 2, reply, 0, 2, littleEndian);

            Assert.Equal(expected, new[] { frame.getData(0, 0), frame.getData(0, 1), frame.getData(1, 0), frame.getData(1, 1) });
        }

        [Fact]
        public void One_byte_sensors_fill_the_frame_row_by_row_from_the_offset()
        {
            // Offset 2 skips the first two sensors, as a frame location of (2, 0) does.
            byte[] reply = { 9, 9, 1, 2, 3, 4, 5, 6 };

            var frame = new Frame(2, 3, reply, 2, 1, true);

            Assert.Equal(3, frame.getData(0, 2));
            Assert.Equal(4, frame.getData(1, 0));
            Assert.Equal(6, frame.getData(1, 2));
        }

        [Theory]
        [InlineData(7, 0)]
        [InlineData(8, 1)]
        public void A_reply_shorter_than_a_frame_is_rejected(int replyLength, int offset)
        {
            Assert.Throws<System.ArgumentException>(() => new Frame(2, 2, new byte[replyLength], offset, 2, true));
        }
    }
}
