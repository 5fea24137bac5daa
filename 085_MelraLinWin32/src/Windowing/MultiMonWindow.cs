using MelraLin.Utils.Types;
using System.Windows;

namespace MelraLin.Win32.Windowing
{
    /// <summary>
    /// A WPF window to move
    /// </summary>
    /// <param name="window"></param>
    public sealed class MultiMonWindow(Window window)
    {
        readonly Window _window = window;

        /// <summary>
        /// Get a unique hash-code for the underlying window 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return _window.GetHashCode();
        }

        /// <summary>
        /// Move a window to a different monitor
        /// </summary>
        /// <param name="monitor">The target monitor to move the window to</param>
        public void MoveToMonitor(Monitor monitor)
        {
            // WorkArea is in device pixels, but WPF window bounds are logical units, so convert
            // through the target monitor's DPI first.
            var logicalRect = monitor.DPI.DeviceRectToLogical(new Rect(
                new Point(monitor.WorkArea.X, monitor.WorkArea.Y),
                new Size(monitor.WorkArea.Width, monitor.WorkArea.Height)));

            // Restore before moving, so the new bounds apply to the window itself. Re-maximizing
            // afterwards then fills the target monitor.
            var maximized = _window.WindowState == WindowState.Maximized;
            if (maximized)
            {
                _window.WindowState = WindowState.Normal;
            }

            _window.Left = logicalRect.Left;
            _window.Top = logicalRect.Top;
            _window.Width = logicalRect.Width;
            _window.Height = logicalRect.Height;

            // Only a window that was maximized before is maximized again. Other windows keep the
            // work-area bounds.
            if (maximized)
            {
                _window.WindowState = WindowState.Maximized;
            }
        }
    }
}
