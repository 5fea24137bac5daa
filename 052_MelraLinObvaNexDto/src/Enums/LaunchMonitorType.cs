/*
 * Launch monitor models; None is 0 and value 1 is not assigned.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum LaunchMonitorType
    {
        None = 0,
        Trackman = 2,
        Galdario = 3,
        BriteTix = 4,
        ForeSightUSB = 5,
        ForeSightSim = 6
    }
}
