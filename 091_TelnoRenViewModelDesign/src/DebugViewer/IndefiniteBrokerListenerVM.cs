namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// One listener of the broker debug view that stays subscribed until it is removed. The design-time
/// view model lists none, so no member is read from it.
/// </summary>
public sealed class IndefiniteBrokerListenerVM
{
}
