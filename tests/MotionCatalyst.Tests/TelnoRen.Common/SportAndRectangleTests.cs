/*
 * Checks the SportDescription.Sports table and SIRectangle geometry in Length2d metres: sorting
 * corners, deriving points, cropping by margins, containment including the border, and refusing a
 * negative size.
 */
using Length2d = MelraLin.MotionCatalyst.DomainModel.Types.Length2d;
using TelnoRen.Common;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommon
{
    public class SportDescriptionTests
    {
        [Fact]
        public void Sports_lists_each_sport_once_with_other_first()
        {
            var sports = SportDescription.Sports;

            // Equal counts before and after Distinct mean no sport appears twice.
            Assert.Equal(sports.Count, sports.Select(s => s.Sport).Distinct().Count());
            Assert.Equal(0, (int)sports[0].Sport);
            Assert.Equal("Other", sports[0].Description);
            Assert.Contains(sports, s => s.Description == "Dance and performance arts" && s.Sport.ToString() == "DanceArtPerforming");
        }
    }

    public class SIRectangleTests
    {
        [Fact]
        public void Corners_are_sorted_whatever_order_they_are_given()
        {
            // The corners (4,0) and (0,2) come out as the smaller and larger of each coordinate.
            var rectangle = new SIRectangle(Length2d.FromMeters(4, 0), Length2d.FromMeters(0, 2));

            Assert.Equal(Length2d.FromMeters(0, 0), rectangle.BottomLeft);
            Assert.Equal(Length2d.FromMeters(4, 2), rectangle.TopRight);
            // Center is the midpoint (2,1), and LeftMiddle is the left edge at half height.
            Assert.Equal(Length2d.FromMeters(2, 1), rectangle.Center);
            Assert.Equal(Length2d.FromMeters(0, 1), rectangle.LeftMiddle);
        }

        [Fact]
        public void Crop_moves_each_edge_inward_by_its_margin()
        {
            // FromMeters takes x, y, width, height. The result shows the margins are left, top,
            // right, bottom: x becomes 0+1 to 10−3, and y becomes 0+4 to 10−2.
            var cropped = SIRectangle.Crop(SIRectangle.FromMeters(0, 0, 10, 10), SIMargins.FromMeters(1, 2, 3, 4));

            Assert.Equal(Length2d.FromMeters(1, 4), cropped.BottomLeft);
            Assert.Equal(Length2d.FromMeters(7, 8), cropped.TopRight);
        }

        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(4, 2, true)]
        [InlineData(4.01, 1, false)]
        [InlineData(1, -0.01, false)]
        public void Spans_includes_the_border(double x, double y, bool expected)
        {
            var rectangle = SIRectangle.FromMeters(0, 0, 4, 2);

            // Both corners count as inside, while 0.01 m beyond an edge does not.
            Assert.Equal(expected, rectangle.Spans(Length2d.FromMeters(x, y)));
        }

        [Fact]
        public void Negative_size_is_rejected()
        {
            // A negative width or a negative height each throws.
            Assert.Throws<ArgumentException>(() => SIRectangle.FromMeters(0, 0, -1, 1));
            Assert.Throws<ArgumentException>(() => SIRectangle.FromMeters(0, 0, 1, -1));
        }
    }
}
