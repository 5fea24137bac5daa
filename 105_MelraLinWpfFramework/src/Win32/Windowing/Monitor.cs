namespace MelraLin.Win32.Windowing;

/// <summary>
/// One display monitor in a MonitorModel's list: its number in that list, whether it is the primary monitor,
/// its whole area and its work area (the area without the task bar), in device pixels.
/// </summary>
public sealed class Monitor
{
    internal Monitor(InteropHelpers.Monitor interopMonitor, int number)
    {
        InteropMonitor = interopMonitor;
        Number = number;
        var bounds = interopMonitor.Bounds;
        var work = interopMonitor.WorkArea;
        FullArea = new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        WorkArea = new System.Drawing.Rectangle(work.X, work.Y, work.Width, work.Height);
    }

    public int Number { get; }

    /// <summary>The primary monitor is the one whose top-left corner is the origin of the screen coordinates.</summary>
    public bool IsPrimary => FullArea.X == 0 && FullArea.Y == 0;

    public System.Drawing.Rectangle FullArea { get; }

    public System.Drawing.Rectangle WorkArea { get; }

    /// <summary>The same monitor with its DPI, as the window placement code reads it.</summary>
    public InteropHelpers.Monitor InteropMonitor { get; }
}
