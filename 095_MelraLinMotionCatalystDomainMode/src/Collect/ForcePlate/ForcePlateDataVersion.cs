/*
 * Force plate data format versions, numbered explicitly 0, 1 and 2.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate
{
    public enum ForcePlateDataVersion
    {
        V0 = 0,
        V1 = 1,
        V2 = 2,
    }
}
