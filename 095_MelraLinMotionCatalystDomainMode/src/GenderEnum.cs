/*
 * Gender options; Male is zero, the default value.
 */
namespace MelraLin.MotionCatalyst.DomainModel;
public enum GenderEnum
{
    Male, Female, Other
}
