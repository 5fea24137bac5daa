/*
 * Declares callback signatures for system-state, student and view-mode changes, plus enums for two
 * viewports and single or side-by-side display.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.State
{
    /// <summary>
    /// Receives the new state first, then the one it replaced.
    /// </summary>
    public delegate void SystemStateChangedDelegate(
        SystemStateEnum currentState, SystemStateEnum previousState);

    public delegate void StudentChanged(IStudent newStudent);

    public delegate void GUIStateChanged(ViewMode mode);

    public enum ViewPort
    {
        A,
        B,
    }

    public enum ViewMode
    {
        Single,
        SideBySide,
    }
}
