namespace TelnoRen.Model.Interfaces.Messages;

/// <summary>
/// Carries a callback, not a flag, so the receiver decides using the window's current visibility.
/// </summary>
public sealed record MessageShowHideDebugWindow(MessageShowHideDebugWindow.DoShow ShouldShow)
{
    public DoShow ShouldShow { get; } = ShouldShow;

    /// <param name="isWindowVisible">Specify IsVisible from level that calls BuilderStandardMenu</param>
    /// <returns>True if you want to ncretement the Visbility of debug window; otherwise, false</returns>
    public delegate bool DoShow(bool isWindowVisible);
}
