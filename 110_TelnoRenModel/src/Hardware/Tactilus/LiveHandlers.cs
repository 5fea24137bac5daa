/*
 * Declares callback types for live pressure frames and stance changes, each paired with the
 * player's handedness flag.
 */
using TelnoRen.Collect.Interfaces;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.Tactilus
{
    public delegate void LivePressureDataHandler(IPressureSample frame, bool isLinks);
    public delegate void LiveStanceChangedHandler(IStanceInfo stance, bool isLinks);
}
