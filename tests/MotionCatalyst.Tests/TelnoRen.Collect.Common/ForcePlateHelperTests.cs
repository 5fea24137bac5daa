/*
 * Checks the fixed layout of the ten force plate channel indices: which are vertical, horizontal
 * or reserved, the names they carry, the order of the vertical and horizontal lists and which
 * channels are inverted. The tests check the helper's members against each other. A change to one
 * classification must be matched in the others, or a cross-check below fails.
 */
using TelnoRen.Collect.Common;
using Xunit;
using Channels = TelnoRen.Collect.Common.ForcePlateHelper.Channels;

namespace MotionCatalyst.Tests.TelnoRenCollectCommon
{
    public class ForcePlateHelperTests
    {
        [Fact]
        public void NumChannels_counts_reserved_channels_but_AllChannels_does_not()
        {
            // Four vertical plus three horizontal make the seven in AllChannels. The other three
            // indices (0, 1 and 9 below) are reserved. The equality also fixes AllChannels' order:
            // vertical channels first, then horizontal.
            Assert.Equal(10, ForcePlateHelper.NumChannels);
            Assert.Equal(7, ForcePlateHelper.AllChannels.Count());
            Assert.Equal(ForcePlateHelper.VerticalChannels.Concat(ForcePlateHelper.HorizontalChannels), ForcePlateHelper.AllChannels);
        }

        [Fact]
        public void Vertical_channels_list_the_front_pair_first()
        {
            // This list is not in index order. Index 2 is named BackLeftZ, yet the front pair
            // comes first here.
            Assert.Equal(new[] { Channels.FrontLeftZ, Channels.FrontRightZ, Channels.BackLeftZ, Channels.BackRightZ },
                ForcePlateHelper.VerticalChannels);
            Assert.Equal(new[] { Channels.FrontX, Channels.BackX, Channels.MiddleY }, ForcePlateHelper.HorizontalChannels);
        }

        // Each index 0..9 is exactly one of vertical, horizontal or reserved.
        [Theory]
        [InlineData(0, false, false, true)]
        [InlineData(1, false, false, true)]
        [InlineData(2, true, false, false)]
        [InlineData(5, true, false, false)]
        [InlineData(6, false, true, false)]
        [InlineData(8, false, true, false)]
        [InlineData(9, false, false, true)]
        [InlineData(-1, false, false, false)]
        [InlineData(42, false, false, false)]
        public void Channel_index_kinds(int channel, bool vertical, bool horizontal, bool reserved)
        {
            // Indices -1 and 42 lie outside 0..9, so all three checks give false there instead of
            // throwing.
            Assert.Equal(vertical, ForcePlateHelper.IsVertical(channel));
            Assert.Equal(horizontal, ForcePlateHelper.IsHorizontal(channel));
            Assert.Equal(reserved, ForcePlateHelper.IsReserved(channel));
        }

        [Fact]
        public void Every_index_has_exactly_one_kind()
        {
            for (int i = 0; i < ForcePlateHelper.NumChannels; i++)
            {
                // Adds up the three checks, so an index that counts as two kinds, or as none,
                // gives a total other than 1.
                int kinds = (ForcePlateHelper.IsVertical(i) ? 1 : 0) + (ForcePlateHelper.IsHorizontal(i) ? 1 : 0) +
                            (ForcePlateHelper.IsReserved(i) ? 1 : 0);
                Assert.Equal(1, kinds);
            }
        }

        [Theory]
        [InlineData(2, "BackLeftZ")]
        [InlineData(8, "MiddleY")]
        [InlineData(9, "Reserved3")]
        [InlineData(42, null)]
        public void GetChannelName_gives_the_member_name(int index, string expected)
        {
            // An index past the last member, such as 42, gives null instead of throwing.
            Assert.Equal(expected, ForcePlateHelper.GetChannelName(index));
        }

        [Fact]
        public void Only_horizontal_channels_are_inverted()
        {
            // Goes over every enum member, reserved ones included, so a new member must keep the
            // same rule.
            foreach (Channels channel in Enum.GetValues(typeof(Channels)))
            {
                Assert.Equal(ForcePlateHelper.IsHorizontal((int)channel), ForcePlateHelper.IsInverted(channel));
            }
        }
    }
}
