/*
 * Previews a lesson's media in a modal WPF dialog. A toggle button plays and pauses the media
 * element, and a 10 ms dispatcher timer copies the playback position onto a slider. The dialog
 * attaches to the ILessonDialogVM found in its DataContext, so the view model can open email and
 * YouTube sub-dialogs, start or pause playback, ask to confirm discarding, and close the window.
 * Bind and Unbind must alternate: Bind throws if a view model is already held, and Unbind throws
 * unless it is passed the one currently held. Closing or disposing stops the timer and removes the
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TelnoRen.Present.Common;
using TelnoRen.Present.MyControls;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for LessonPreviewDialog.xaml
    /// </summary>
    public partial class LessonPreviewDialog : DialogWindow, IDisposable
    {
        /// <summary>
        /// Ticks every 10 ms, but it is only started from MediaPlayerMediaOpened, and only when the
        /// media reports a duration.
        /// </summary>
        private readonly DispatcherTimer timer;

        /// <summary>
        /// True between the slider's DragStarted and DragCompleted, so that timer ticks do not move
        /// the thumb back while the user drags it.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// The view model whose events are currently subscribed, or null when the DataContext is
        /// not an ILessonDialogVM.
        /// </summary>
        private ILessonDialogVM _vm;

        #region Constructor

        public LessonPreviewDialog()
        {
            InitializeComponent();
            timer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(10)};
            timer.Tick += TimerTick;
            MediaPlayer.Pause();
            ShowInTaskbar = false;
            MediaPlayer.MediaFailed += MediaPlayerMediaFailed;
            KeyDown += LessonPreviewDialogKeyDown;
            DataContextChanged += HandleDataContextChanged;

            // Passing _vm itself satisfies Unbind's identity check, so the handler cannot throw
            // even if Dispose has already cleared _vm.
            Closed += (o, args) => { timer.Stop(); Unbind(_vm); };

            // Covers a DataContext that is already set at construction, since DataContextChanged
            // only reports later changes; a null value leaves _vm null.
            Bind(DataContext);
        }

        #endregion

        public void Dispose()
        {
            timer.Stop();
            Unbind(_vm);
        }

        private void HandleDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbinding first clears _vm, so Bind's not-null guard passes when one view model
            // replaces another.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(Object newValue)
        {
            // Rejects a second bind without an Unbind, which would leave the first view model's
            // handlers attached.
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            _vm = newValue as ILessonDialogVM;
            if (_vm == null) return;
            _vm.ShowYoutubeDialog += ShowYouTubeDialog;
            _vm.ShowEmailDialog += ShowEmailDialog;
            _vm.CloseDialog += VMCloseDialog;
            _vm.PausePlayback += VMPausePlayback;
            _vm.StartPlayback += VMStartPlayback;
            _vm.ShowDiscardMessageBox += VMShowDiscardMessageBox;
        }

        private void VMShowDiscardMessageBox()
        {
            var result = MessageDialog.ShowQuestionDialog(
                this,
                "Close Dialog",
                "Are you sure you want to close the lesson dialog? This will not cancel uploads in progress.",
                MessageBoxButton.OKCancel);

            // Cancel leaves the dialog open; only OK asks the view model to close.
            if (result == MessageBoxResult.OK) _vm.Close();
        }

        private void Unbind(Object oldValue)
        {
            var vm = oldValue as ILessonDialogVM;
            // For example, Unbind(null) while a view model is bound throws rather than leaving its
            // handlers attached.
            if(_vm != vm) throw new ArgumentException("vm argument is not same as already bound vm");
            if (_vm != null)
            {
                _vm.ShowYoutubeDialog -= ShowYouTubeDialog;
                _vm.ShowEmailDialog -= ShowEmailDialog;
                _vm.CloseDialog -= VMCloseDialog;
                _vm.PausePlayback -= VMPausePlayback;
                _vm.StartPlayback -= VMStartPlayback;
                _vm.ShowDiscardMessageBox -= VMShowDiscardMessageBox;
            }
            _vm = null;
        }

        private void ShowEmailDialog(IQuickEmailVM vm)
        {
            // The using block disposes the sub-dialog as soon as the modal ShowDialog returns.
            using(var dlg = new QuickEmailDialog
                {
                    DataContext = vm,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                })
                dlg.ShowDialog();
        }

        private void ShowYouTubeDialog(IUploadToYouTubeDialogVM vm)
        {
            using(var dlg = new UploadToYouTubeDialog
                {
                    DataContext = vm,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                })
                dlg.ShowDialog();
        }

        private void LessonPreviewDialogKeyDown(object sender, KeyEventArgs e)
        {
            // IsChecked is nullable; the indeterminate state is ignored. Flipping it raises
            // Checked or Unchecked, which plays or pauses the media.
            if (e.Key == Key.Space && PlayPauseButton.IsChecked != null)
            {
                PlayPauseButton.IsChecked = !(bool)PlayPauseButton.IsChecked;
            }
        }

        private void MediaPlayerMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MessageDialog.ShowErrorDialog("Failed to open media",
                                          "An error occured while trying to open media.\nIf this problem persists, please contact support");
            // Close raises Closed, which stops the timer and unbinds the view model.
            Close();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            if (!isDragging)
                PositionSlider.Value = MediaPlayer.Position.TotalMilliseconds;
        }

        private void VMPausePlayback()
        {
            // Playback is controlled through the button state, so the Unchecked handler pauses the
            // media and the button stays in sync.
            PlayPauseButton.IsChecked = false;
        }

        private void VMStartPlayback()
        {
            PlayPauseButton.IsChecked = true;
        }

        private void VMCloseDialog()
        {
            // Only this handler is removed here; Close then raises Closed, whose Unbind removes
            // the rest.
            _vm.CloseDialog-=VMCloseDialog;
            Close();
        }

        #region Media events

        private void MediaPlayerMediaOpened(object sender, RoutedEventArgs e)
        {
            // Media without a known duration leaves the slider maximum unchanged and the timer
            // stopped, so the slider does not follow playback.
            if (MediaPlayer.NaturalDuration.HasTimeSpan)
            {
                PositionSlider.Maximum = MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
                timer.Start();
            }
        }

        private void MediaPlayerMediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds to the start and resets the slider and button, so the next press of play
            // begins from zero.
            MediaPlayer.Stop();
            MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
            PositionSlider.Value = 0;
            PlayPauseButton.IsChecked = false;
        }

        #endregion

        #region Handling press events
        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> e) {
        }

        /// <summary>
        /// Handler for play/pause
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayPauseButtonChecked(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Play();
        }

        /// <summary>
        /// Handler for play/pause
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayPauseButtonUnchecked(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Pause();
        }

        /// <summary>
        /// Handler for slider drag start
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PositionSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            isDragging = true;
        }

        /// <summary>
        /// Handler for slider release
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PositionSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Seeks only when the drag is released, then lets timer ticks drive the slider again.
            MediaPlayer.Position = TimeSpan.FromMilliseconds(PositionSlider.Value);
            isDragging = false;
        }

        /// <summary>
        /// Handler for mouse wheel changes on the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
        {
            // Each wheel step leaves playback paused, with the button unchecked to match.
            MediaPlayer.Pause();
            PlayPauseButton.IsChecked = false;

            if (e.Delta > 0)
            {
                // Each wheel notch moves 2% of the duration; for a 300000 ms clip that is 6000 ms
                // forward or back.
                MediaPlayer.Position += TimeSpan.FromMilliseconds(MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds * 0.02);
            }
            else if (e.Delta < 0)
            {
                MediaPlayer.Position -= TimeSpan.FromMilliseconds(MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds * 0.02);
            }

            // Clamps the result to the range from 0 to the duration, so stepping past either end
            // lands exactly on it.
            if (MediaPlayer.Position.TotalMilliseconds > MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds)
                MediaPlayer.Position = TimeSpan.FromMilliseconds(MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds);
            if (MediaPlayer.Position.TotalMilliseconds < 0)
                MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
        }
        #endregion
    }
}
