using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenVideoInterfaces
{
    public class CameraAngleNameParseHelperTests
    {
        [Theory]
        [InlineData(null, CameraAngleEnum.NotSet)]
        [InlineData("", CameraAngleEnum.NotSet)]
        // An enum name is taken as it stands, in any case.
        [InlineData("RIGHTFACEON", CameraAngleEnum.RightFaceOn)]
        [InlineData("Topdown", CameraAngleEnum.Topdown)]
        // Legacy names the customers used map to their angle.
        [InlineData("Side", CameraAngleEnum.DownTheLine)]
        [InlineData("front", CameraAngleEnum.RightFaceOn)]
        [InlineData("Face on left", CameraAngleEnum.LeftFaceOn)]
        [InlineData("hand held", CameraAngleEnum.FreeHand)]
        // A misspelt name goes to the most similar angle.
        [InlineData("down teh lnie", CameraAngleEnum.DownTheLine)]
        // A name like none of them leaves the angle to the detector.
        [InlineData("qqqqqqqqqq", CameraAngleEnum.DefaultAngle)]
        public void Angle_names_are_read_as_their_angle(string name, CameraAngleEnum expected)
        {
            Assert.Equal(expected, CameraAngleNameParseHelper.ParseCameraAngle(name));
        }

        [Fact]
        public void A_source_reads_its_angle_from_the_angle_name()
        {
            var source = new VideoSourceDirectShow("@device:pnp:cam1", "USB camera") { Angle = "down the line" };

            Assert.Equal(CameraAngleEnum.DownTheLine, source.CameraAngle);
            Assert.Equal(VideoSourceType.DirectShow, source.Type);
            Assert.Equal(VideoSourceType.DV, VideoSourceDirectShow.CreateDV("@device:dv", "DV deck").Type);
        }
    }
}
