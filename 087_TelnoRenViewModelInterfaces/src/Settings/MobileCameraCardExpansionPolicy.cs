namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// Decides whether a <see cref="MobileCameraPhoneVM"/> should auto-expand its card view
/// when its state transitions. Extracted from the VM so the rule is exercisable from tests
/// without standing up the full Universal ActivityLog / DeviceController stack that the VM
/// imports.
/// </summary>
public static class MobileCameraCardExpansionPolicy
{
    /// <summary>
    /// Returns <c>true</c> for the states where the phone needs operator attention via a
    /// tile action button (Install, Retry, Reconnect, Update). Other states either auto-resolve
    /// or surface their own user dialog.
    /// </summary>
    public static bool NeedsAttention(MobileCameraCardState state) => state switch
    {
        MobileCameraCardState.MissingApp or
        MobileCameraCardState.LaunchFailed or
        MobileCameraCardState.AuthMismatch or
        MobileCameraCardState.VersionMismatch => true,
        _ => false,
    };

    /// <summary>
    /// Returns <c>true</c> when the transition from <paramref name="previousState"/> to
    /// <paramref name="newState"/> should auto-expand a collapsed card. Suppressed when the
    /// state hasn't actually changed, when the new state isn't an attention state, or when
    /// the operator explicitly collapsed during the same state episode (collapsed-for-state
    /// equals the new state).
    /// </summary>
    public static bool ShouldAutoExpand(
        MobileCameraCardState previousState,
        MobileCameraCardState newState,
        MobileCameraCardState? collapsedForState)
    {
        // A repeated state is not a transition, so re-raising the same state never expands the
        // card again.
        if (newState == previousState)
            return false;
        // Only MissingApp, LaunchFailed, AuthMismatch and VersionMismatch trigger expansion.
        if (!NeedsAttention(newState))
            return false;
        // If the operator collapsed the card during this same attention state, it stays collapsed.
        // When collapsedForState is null or a different state, the card expands.
        return collapsedForState != newState;
    }
}
