/*
 * Holds one shared integer constant, 1000, used for force vector values.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.ForceVectors
{
    public static class ForceVectorConstants
    {
        /// <summary>
        /// 1000 newtons == 1 kilonewton
        /// </summary>
        public const int NewtonsPerMeter = 1000;
    }
}
