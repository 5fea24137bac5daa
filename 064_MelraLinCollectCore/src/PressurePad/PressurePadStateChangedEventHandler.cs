/*
 * State-change event signature whose sender is a pressure pad device, with
 * PressurePadStateChangedEventArgs.
 */
namespace MelraLin.Collect.Core.PressurePad;

public delegate void PressurePadStateChangedEventHandler(IPressurePadDevice sender, PressurePadStateChangedEventArgs args);
