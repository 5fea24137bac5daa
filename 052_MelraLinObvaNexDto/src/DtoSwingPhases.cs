/*
 * Swing phases, numbered implicitly 0 (Address) to 4 (Relax) in order.
 */
namespace MelraLin.ObvaNex.Dto
{
    public enum DtoSwingPhases
    {
        Address,
        TakeAway,
        DownSwing,
        FollowThrough,
        Relax,
    }
}
