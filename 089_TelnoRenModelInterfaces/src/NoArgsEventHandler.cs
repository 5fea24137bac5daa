/*
 * Event handler signature that carries only the sender and no event arguments.
 */
namespace TelnoRen.Model.Interfaces
{
    public delegate void NoArgsEventHandler(object sender);
}
