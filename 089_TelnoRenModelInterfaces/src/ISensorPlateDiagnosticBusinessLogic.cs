/*
 * Runs diagnostics on a pressure pad and checks whether its sensor plate identifier is supported.
 */
using System;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces;

public interface ISensorPlateDiagnosticBusinessLogic : IDisposable
{
    void Diagnostics(IPressurePadDevice pressurePad);
    bool IsSensorPlateSupported(PressurePadIdentifier ppId);
}
