/*
 * Declares a contract that returns a pressure-pad identifier for a given COM port name.
 */
using MelraLin.Collect.Core.PressurePad;

namespace MelraLin.Collect.BrisaVo;

public interface IBrisaVoIdentifierService
{
    PressurePadIdentifier GetIdentifier(string comPort);
}
