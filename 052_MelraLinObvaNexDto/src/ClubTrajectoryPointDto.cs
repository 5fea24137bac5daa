/*
 * One sampled club position in three coordinates, with speed, time and an offset value per sample.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ClubTrajectoryPointDto
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Speed { get; set; }
        public double Time { get; set; }
        public double Offset { get; set; }
    }
}
