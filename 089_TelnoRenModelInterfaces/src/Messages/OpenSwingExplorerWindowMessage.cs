/*
 * Message record whose flag says whether to show the swing explorer window.
 */
namespace TelnoRen.Model.Interfaces.Messages;

public sealed record OpenSwingExplorerWindowMessage(bool Show);
