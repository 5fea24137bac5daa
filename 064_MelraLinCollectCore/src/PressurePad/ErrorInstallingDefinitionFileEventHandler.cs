/*
 * Delegate signature for handlers of definition file installation errors, given a sender and the
 * error arguments.
 */
namespace MelraLin.Collect.Core.PressurePad;

public delegate void ErrorInstallingDefinitionFileEventHandler(object sender, ErrorInstallingDefinitionFileEventArgs args);
