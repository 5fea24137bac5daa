/*
 * Copies a TiltRollStatus into a new instance, carrying over the measured tilt and roll together
 * with each recommended value and its tolerance.
 */
namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport
{
    public static class TiltRollStatusHelper
    {
        public static void DeepCopy(TiltRollStatus input, out TiltRollStatus output)
        {
            output = new TiltRollStatus
            {
                Tilt = input.Tilt,
                RecommendedTilt = input.RecommendedTilt, 
                RecommendedTiltTolerance = input.RecommendedTiltTolerance,
                Roll = input.Roll,
                RecommendedRoll = input.RecommendedRoll,
                RecommendedRollTolerance = input.RecommendedRollTolerance
            };
        }
    }
}
