/*
 * Whether a session is for one student or for a group.
 */
namespace TelnoRen.Model.Interfaces
{
    public enum SessionType
    {
        /// <summary>
        /// Single is the zero value, so an uninitialised SessionType reads as Single.
        /// </summary>
        Single,
        Group
    }
}
