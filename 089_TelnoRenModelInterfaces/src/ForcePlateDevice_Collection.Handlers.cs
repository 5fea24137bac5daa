/*
 * Signature for events reporting a force plate model swap, passing the old model and then the new
 * one.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public delegate void ForcePlateHandler(IForcePlateModel oldModel, IForcePlateModel newModel);
}
