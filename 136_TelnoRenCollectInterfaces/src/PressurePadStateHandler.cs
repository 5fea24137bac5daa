/*
 * Signature for handlers told about pressure pad state changes such as Ready or ZeroSet.
 */
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Collect.Interfaces
{
    public delegate void PressurePadStateHandler(PressurePadEvents e);

}
