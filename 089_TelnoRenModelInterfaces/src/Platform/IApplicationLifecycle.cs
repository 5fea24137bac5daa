namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Provides application lifecycle and window management services.
/// </summary>
public interface IApplicationLifecycle
{
    /// <summary>
    /// Returns the native handle of the main window. IScreenCaptureService.Start takes this kind of
    /// handle.
    /// </summary>
    nint GetMainWindowHandle();
    /// <summary>
    /// Takes a process exit code and a reason for the shutdown.
    /// </summary>
    void ForceShutdown(int exitCode, string reason);
    event EventHandler Activated;
    event EventHandler Deactivated;
}
