/*
 * Names activity groups; values follow declaration order, Favorites being zero.
 */
namespace MelraLin.MotionCatalyst.DomainModel;

public enum ActivityGroupEnum
{
    Favorites,
    Golf,
    Baseball,
    Jumps,
    Strength,
    Balance,
    Other,
    Softball,
}
