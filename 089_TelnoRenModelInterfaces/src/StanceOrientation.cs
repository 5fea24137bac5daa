/*
 * Categories of stance orientation; NEUTRAL is the zero value, so it is also the default.
 */
namespace TelnoRen.Model.Interfaces
{
    public enum StanceOrientation
    {
        NEUTRAL,
        CLOSED,
        OPEN
    }
}
