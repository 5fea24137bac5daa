/*
 * Error event signature whose sender is a pressure pad device, with
 * PressurePadErrorEventHandlerArgs.
 */
namespace MelraLin.Collect.Core.PressurePad;

public delegate void PressurePadErrorEventHandler(IPressurePadDevice sender, PressurePadErrorEventHandlerArgs args);
