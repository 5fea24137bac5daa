/*
 * Signature for events reporting a pressure pad model swap, passing the old model and then the new
 * one.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public delegate void PressurePadHandler(IPressurePadModel oldModel, IPressurePadModel newDevice);
}
