/*
 * Drives an optional full-screen student window on a secondary monitor. It mirrors live video and
 * drawing elements into that window and switches its logo, status text and video area as the
 * workspace and capture state change. The constructor subscribes to the shared StateModel events
 * straight away, but each handler returns early until Load has created the window. Load creates it
 * only when the student screen setting is on and more than one screen exists. SetVideoVisualSource
 * and SetDrawingVisualSource wrap caller elements in live VisualBrush rectangles, and Unload
 * closes the window so that Load can build it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Present.Common;
using TelnoRen.Present.GUI.StudentWindow;
using System.Linq;
using Screen = System.Windows.Forms.Screen;

namespace TelnoRen.Present.GUI.Controllers
{
    public class StudentScreenController
    {
        /// <summary>
        /// Monitor helper created once per controller; it supplies the monitor list and the primary
        /// index, and it moves the student window between monitors.
        /// </summary>
        private readonly MultiMonController _mm;
        private IdentifierWindow _identifierWindow;
        /// <summary>
        /// Set only when Load actually creates the window; it stops a second window from being
        /// built and gates the visual-source setters.
        /// </summary>
        private bool _loaded;
        private StudentScreenWindow _studentWindow;

        public StudentScreenController()
        {
            _mm = new MultiMonController();
            // The primary index is copied once here; setting this property later does not change
            // _mm, and Load compares against _mm.PrimaryMonitor directly.
            PrimaryMonitor = _mm.PrimaryMonitor;

            // Handlers are attached before any window exists; each checks _studentWindow for null,
            // so events raised before Load are ignored.
            StateModel.Instance.Capture.StateChanged += CaptureStateChanged;
            StateModel.Instance.Workspace.SystemStateChanged += WorkspaceSystemStateChanged;
            StateModel.Instance.Workspace.TakeOpened += TakeOpened;
            StateModel.Instance.Workspace.TakeClosed += TakeClosed;
        }

        public bool Active { get; private set; }

        public int Monitors
        {
            get { return _mm.Monitors.Count; }
        }

        /// <summary>
        /// Write-only; a value set while no student window exists is dropped, not kept for later.
        /// </summary>
        public string Status
        {
            set
            {
                if (_studentWindow != null)
                {
                    _studentWindow.StatusLabel.Content = value;
                }
            }
        }

        public int PrimaryMonitor { get; set; }

        public StudentScreenWindow StudentWindow
        {
            get { return _studentWindow; }
        }

        private void TakeOpened(ViewPort viewPort, ITake take)
        {
            if (_studentWindow == null)
                return;

            // Only ViewPort A drives the student screen: opening a take there hides the logo so
            // the mirrored video shows, provided the student screen setting is on.
            if (viewPort == ViewPort.A)
                if (SettingsModel.Instance.General.UseStudentScreen)
                    _studentWindow.LogoRectangle.Visibility = Visibility.Collapsed;
        }

        private void TakeClosed(ViewPort viewPort, ITake take)
        {
            if (_studentWindow == null)
                return;

            // Closing the ViewPort A take passes null to both setters, which makes
            // CreateVisualBrushElement return null and empties both view elements, then brings the
            // logo back.
            if (viewPort == ViewPort.A)
            {
                SetDrawingVisualSource(null);
                SetVideoVisualSource(null);
                if (StudentWindow != null) StudentWindow.LogoRectangle.Visibility = Visibility.Visible;
            }
        }

        private void WorkspaceSystemStateChanged(SystemStateEnum state, SystemStateEnum previousState)
        {
            if (_studentWindow == null)
                return;

            // States not matched below leave the window as it is. Busy playback shows the "Please
            // Wait" label over the video area, while busy capture sets the same text but keeps the
            // label hidden; both paused states bring back the logo and collapse the video.
            if (state == SystemStateEnum.PlayingBackBusy)
            {
                _studentWindow.StatusLabel.Visibility = Visibility.Visible;
                _studentWindow.StatusLabel.Content = "Please Wait";
                _studentWindow.LogoRectangle.Visibility = Visibility.Hidden;
                _studentWindow.StudentVideoViewBox.Visibility = Visibility.Visible;
            }

            if (state == SystemStateEnum.CapturingPaused || state == SystemStateEnum.PlayingBackPaused)
            {
                _studentWindow.StatusLabel.Visibility = Visibility.Hidden;
                _studentWindow.LogoRectangle.Visibility = Visibility.Visible;
                _studentWindow.StudentVideoViewBox.Visibility = Visibility.Collapsed;
            }

            if (state == SystemStateEnum.CapturingBusy)
            {
                _studentWindow.StatusLabel.Visibility = Visibility.Hidden;
                _studentWindow.StatusLabel.Content = "Please Wait";
                _studentWindow.LogoRectangle.Visibility = Visibility.Hidden;
                _studentWindow.StudentVideoViewBox.Visibility = Visibility.Visible;
            }

        }

        private void CaptureStateChanged()
        {
            if (_studentWindow == null)
                return;

            // BeginInvoke queues the label update on the window's dispatcher thread, because WPF
            // controls may only be changed from the thread that owns them; this lets the handler
            // run whichever thread raises the event.
            _studentWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    _studentWindow.StatusLabel.Content = 
                        StateModel.Instance.Capture.IsFinished ? "Ready To Capture" : "Saving Swing...";
                }));
        }

        public void Load()
        {
            if (!_loaded)
            {
                // The window is first sized to the working area of the first screen in the list;
                // MoveToMonitor relocates it afterwards when another monitor is configured.
                var screen = Screen.AllScreens[0].WorkingArea;

                // With a single screen or the setting off, nothing is created and _loaded stays
                // false, so a later Load call tries again.
                if (SettingsModel.Instance.General.UseStudentScreen
                    && Screen.AllScreens.Length > 1)
                {
                    // Created collapsed, borderless and out of the taskbar, so it stays invisible
                    // until it is shown on the chosen monitor.
                    _studentWindow = new StudentScreenWindow
                                         {

                                             WindowStartupLocation = WindowStartupLocation.Manual,
                                             Left = screen.Left,
                                             Top = screen.Top,
                                             Width = screen.Width,
                                             Height = screen.Height,
                                             WindowStyle = WindowStyle.None,
                                             Visibility = Visibility.Collapsed,
                                             ShowInTaskbar = false
                                         };
                    
                    _studentWindow.Topmost = true;
                    _studentWindow.Loaded += StudentWindowLoaded;
                    _loaded = true;

                    _mm.AddWindow(_studentWindow);

                    // The window is moved and shown only when the configured monitor differs from
                    // the primary one; if they match it stays collapsed, so the student screen is
                    // not put over the primary display here.
                    if (SettingsModel.Instance.General.StudentScreenMonitor != _mm.PrimaryMonitor)
                    {
                        MoveToMonitor(SettingsModel.Instance.General.StudentScreenMonitor);
                        _studentWindow.Show();
                    }
                }
            }
        }

        public void IdentifyMonitors()
        {
            // Skipped while _identifierWindow is set. The loop creates one topmost window per
            // screen, placed at that screen's top-left corner and labelled with its 1-based index
            // (the second screen shows 2). Each pass overwrites the field, and closing any of
            // these windows clears it.
            if (_identifierWindow == null)
            {
                for (var i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    _identifierWindow = new IdentifierWindow
                                            {
                                                WindowStartupLocation = WindowStartupLocation.Manual,
                                                Topmost = true,
                                                Left = System.Windows.Forms.Screen.AllScreens[i].Bounds.X,
                                                Top = System.Windows.Forms.Screen.AllScreens[i].Bounds.Y,
                                                IdLabel = {Content = i + 1}
                                            };
                    
                    _identifierWindow.Show();
                    _identifierWindow.Closed += IdentifierWindowClosed;
                }
            }
        }

        void IdentifierWindowClosed(object sender, System.EventArgs e)
        {
            _identifierWindow = null;
        }

        private void StudentWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (_studentWindow != null)
            {
                // Maximizing only after the window has loaded makes it fill whichever monitor it
                // was moved to, not just the size set in Load.
                _studentWindow.WindowState = WindowState.Maximized;
                _studentWindow.Topmost = true;
            }
        }

        public void Unload()
        {
            if (_loaded)
            {
                if (_studentWindow != null)
                {
                    // Resetting _loaded stops the visual-source setters from touching the closed
                    // window and lets Load create a fresh one.
                    _studentWindow.Close();
                }
                _loaded = false;
            }
        }

        public void SetVideoVisualSource(FrameworkElement source)
        {
            if (_loaded && _studentWindow != null)
            {
                // The grid turns black whenever a video source is set, including null, so the
                // space left around uniformly stretched video is black.
                _studentWindow.StudentGrid.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
                _studentWindow.VideoViewElement.Child = CreateVisualBrushElement(source);
            }
        }

        public void SetDrawingVisualSource(FrameworkElement source)
        {
            if (_loaded && _studentWindow != null)
            {
                _studentWindow.DrawViewElement.Child = CreateVisualBrushElement(source);
            }
        }

        /// <summary>
        /// Returns a rectangle painted with a live VisualBrush of source, so it mirrors the
        /// rendering of source without reparenting it; a null source yields null, which clears the
        /// caller's Child.
        /// </summary>
        private static Rectangle CreateVisualBrushElement(FrameworkElement source)
        {
            if (source == null)
                return null;

            // The initial size is only a snapshot: the bindings below replace it so the rectangle
            // follows the ActualWidth and ActualHeight of source as it resizes, and Uniform
            // stretch keeps the aspect ratio inside that box.
            var rect = new Rectangle {Width = source.ActualWidth, Height = source.ActualHeight};
            var brush = new VisualBrush(source) { Stretch = Stretch.Uniform, TileMode = TileMode.None };
            rect.Fill = brush;

            // Bind width and height values
            var w = new Binding("ActualWidth") { Source = source };
            var h = new Binding("ActualHeight") { Source = source };
            rect.SetBinding(FrameworkElement.WidthProperty, w);
            rect.SetBinding(FrameworkElement.HeightProperty, h);

            return rect;
        }

        public void MoveToMonitor(int nr)
        {
            // Only indexes below the monitor count are accepted, so with two monitors nr 1 moves
            // the window and nr 2 is ignored. The choice is written to the settings before the
            // move, so the next Load uses it.
            if (nr < _mm.Monitors.Count)
            {
                SettingsModel.Instance.General.StudentScreenMonitor = nr;
                _mm.MoveWindowToMonitor(_studentWindow, _mm.Monitors[nr]);
            }
        }
    }
}
