/*
 * One sampled ball position in three coordinates plus the time of that sample.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class BallTrajectoryPointDto
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Time { get; set; }
    }
}
