using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities.Windowing;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Present.GUI.StudentWindow;

namespace TelnoRen.Present.GUI.Controllers
{
    /// <summary>
    /// Owns the full-screen student window and the per-monitor identifier windows. Numbers passed
    /// to MoveToMonitor are indexes into the monitor list.
    /// </summary>
    public class StudentScreenController
    {
        private readonly MultiMonController _mm;

        private IdentifierWindow _identifierWindow;
        private bool _loaded;
        private StudentScreenWindow _studentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="StudentScreenController" /> class.
        /// </summary>
        public StudentScreenController()
        {
            // Gets a list of systems monitors
            _mm = new MultiMonController();
            PrimaryMonitor = _mm.PrimaryMonitor.Number;
        }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="StudentScreenController" /> is active
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active { get; private set; }

        /// <summary>
        ///     Gets the number of monitors
        /// </summary>
        /// <value>The number of monitors.</value>
        public int Monitors
        {
            get { return _mm.Monitors.Count; }
        }

        /// <summary>
        ///     Gets the primary monitor index
        /// </summary>
        /// <value>The index of the primary monitor.</value>
        public int PrimaryMonitor { get; set; }

        /// <summary>
        ///     Gets the student window.
        /// </summary>
        /// <value>The student window.</value>
        public StudentScreenWindow StudentWindow
        {
            get { return _studentWindow; }
        }

        /// <summary>
        ///     Loads the student screen window.
        /// </summary>
        /// <param name="studentScreenVM">The student screen vm.</param>
        public void Load(IStudentScreenVM studentScreenVM)
        {
            // _loaded is set only when a student window is actually created. With the setting off
            // or a single monitor, a later call tries again.
            if (!_loaded)
            {
                // The window starts hidden on the primary monitor's work area, and is moved if
                // another monitor is configured.
                Rectangle primaryMonitor = _mm.PrimaryMonitor.WorkArea;
                //setup the student window
				if (SettingsModel.Instance.General.UseStudentScreen && _mm.Monitors.Count > 1)
                {
                    _studentWindow = new StudentScreenWindow
                                         {
                                             // hack: so that the window is initialized BEFORE it is shown
                                             DataContext = studentScreenVM,
                                             WindowStartupLocation = WindowStartupLocation.Manual,
                                             Left = primaryMonitor.Left,
                                             Top = primaryMonitor.Top,
                                             Width = primaryMonitor.Width,
                                             Height = primaryMonitor.Height,
                                             WindowStyle = WindowStyle.None,
                                             Visibility = Visibility.Hidden,
                                             ShowInTaskbar = false,
                                             Topmost = true
                                         };
                    // Maximizing waits for Loaded so it applies on whichever monitor the window
                    // was moved to.
                    _studentWindow.Loaded += StudentWindowLoaded;
                    _loaded = true;

                    _mm.AddWindow(_studentWindow);

					// The window is shown only when the configured monitor differs from the
					// primary one.
					if ( SettingsModel.Instance.General.StudentScreenMonitor != _mm.PrimaryMonitor.Number )
                    {
						// Moved before Show, so the window first appears on the target monitor.
						MoveToMonitor( SettingsModel.Instance.General.StudentScreenMonitor );
                        _studentWindow.Show();
                    }
                }
            }
        }

        /// <summary>
        ///     Identifies the monitors by showing a small window with a number on each screen
        /// </summary>
        public void IdentifyMonitors()
        {
            // New windows are created only while the field is null. The Closed handler clears it,
            // which allows another round.
            if (_identifierWindow == null)
            {
                // One window per monitor, numbered from 1 in list order. For example, the third
                // monitor in the list shows 3.
                List<Monitor> monitors = _mm.Monitors.ToList();
                for (int index = 0; index < monitors.Count; index++)
                {
                    _identifierWindow = new IdentifierWindow();
                    _identifierWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    _identifierWindow.Topmost = true;
                    _identifierWindow.Left = monitors[index].FullArea.X;
                    _identifierWindow.Top = monitors[index].FullArea.Y;
                    _identifierWindow.Id = index + 1;
                    _identifierWindow.Closed += IdentifierWindowClosed;
                    _identifierWindow.Show();
                }
            }
        }

        private void IdentifierWindowClosed(object sender, EventArgs e)
        {
            _identifierWindow = null;
        }

        private void StudentWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (_studentWindow != null)
            {
                _studentWindow.WindowState = WindowState.Maximized;
                _studentWindow.Topmost = true;
            }
        }

        /// <summary>
        ///     Unloads this instance.
        /// </summary>
        public void Unload()
        {
            if (_loaded)
            {
                if (_studentWindow != null)
                {
                    // Because _loaded is reset, the next Load builds a new window.
                    _studentWindow.Close();
                }
                _loaded = false;
            }
        }

        /// <summary>
        ///     Moves to monitor.
        /// </summary>
        /// <param name="nr">The nr.</param>
        public void MoveToMonitor(int nr)
        {
            // Numbers at or above the monitor count are ignored and not written to settings.
            if (nr < _mm.Monitors.Count)
            {
				// Saved before moving, so the next Load uses the same monitor.
				SettingsModel.Instance.General.StudentScreenMonitor = nr;
                _mm.MoveWindowToMonitor(_studentWindow, _mm.Monitors[nr]);
            }
        }
    }
}
