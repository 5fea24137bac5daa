/*
 * Error event signature whose sender is a pressure pad streamer, with PressurePadErrorEventArgs.
 */
namespace MelraLin.Collect.Core.PressurePad;

public delegate void PressurePadDeviceErrorEventHandler(IPressurePadStreamer sender, PressurePadErrorEventArgs args);
