/*
 * Runs an analysis menu bar. It keeps a clock label current every ten seconds while the control is
 * loaded. It opens a lesson preview dialog when the lesson toolbar's view model raises
 * ShowLessonDialog, and it drives a student picker popup from a toggle button. The control's own
 * DataContext is tracked as an IAnalysisVM through Bind and Unbind and used when a storyboard
 * completes. The toolbar's DataContext is tracked separately, with a flag so its handler stays
 * attached at most once.
 */
namespace TelnoRen.Present.GUI.UserControls
{
    using System;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Present.GUI.Dialogs;
    using TelnoRen.Services.Logging;
    using TelnoRen.ViewModel.Interfaces;

    public partial class AnalysisMenu
    {
        private Timer _clockTimer;
        private bool _isHookedUp;
        private IAnalysisLessonRecordingVM _lessonRecordingVM;
        private IAnalysisVM _vm;

        public AnalysisMenu()
        {
            InitializeComponent();
            this.LessonToolbar.DataContextChanged += LessonToolbarDataContextChanged;
            this.LessonToolbar.Loaded += LessonToolbarLoaded;
            this.DataContextChanged += AnalysisMenuDataContextChanged;
            this.Loaded += AnalysisMenuLoaded;
            this.Unloaded += AnalysisMenuUnloaded;

            // Binds the DataContext present at construction. Later changes go through
            // AnalysisMenuDataContextChanged, whose Unbind expects the old value to be the one
            // bound here.
            Bind(this.DataContext);
        }

        private void Bind(object newValue)
        {
            if (_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }
            _vm = newValue as IAnalysisVM;
        }

        void Unbind(object oldValue)
        {
            // The old value must match what is bound, otherwise this throws; null matches null
            // when the earlier context was not an IAnalysisVM.
            var oldVM = oldValue as IAnalysisVM;
            if (_vm != oldVM)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            _vm = null;
        }

        void AnalysisMenuDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        void AnalysisMenuLoaded(object sender, RoutedEventArgs e)
        {
            // Shows the time at once, so the label is not stale for the first ten seconds.
            Clock.Content = DateTime.Now.ToShortTimeString();
            if (_clockTimer == null)
            {
                //create a timer that fires off every ten seconds
                _clockTimer = new Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            }

            //start it up
            _clockTimer.Start();
            _clockTimer.Disposed += ClockTimerDisposed;
            _clockTimer.Elapsed += TimerElapsed;
        }

        private static void ClockTimerDisposed(object sender, EventArgs e)
        {
            Log.Present.Debug("Clock timer disposed" + e);
        }

        void AnalysisMenuUnloaded(object sender, RoutedEventArgs e)
        {
            // Only stops the timer; it is kept, not disposed, and is restarted on the next Loaded.
            if (_clockTimer != null)
            {
                //stop the timer
                _clockTimer.Stop();
            }
        }

        void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the label update is
            // posted to the UI thread through the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() => Clock.Content = DateTime.Now.ToShortTimeString()));
        }

        private void StudentListPopupClosed(object sender, EventArgs e)
        {
            // However the popup closes, the toggle button is unchecked and the search text
            // cleared, so the next open starts with an empty search.
            SwitchGolferButton.IsChecked = false;
            SearchTextBox.Text = string.Empty;
        }

        private void StudentListPopupOpened(object sender, EventArgs e)
        {
            SearchTextBox.Focus();
        }

        private void LessonToolbarLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, and the flag keeps ShowLessonDialog from being
            // subscribed twice.
            if (!_isHookedUp)
            {
                _lessonRecordingVM = LessonToolbar.DataContext as IAnalysisLessonRecordingVM;
                if (_lessonRecordingVM != null)
                {
                    _lessonRecordingVM.ShowLessonDialog += HandleShowLessonDialog;
                    _isHookedUp = true;
                }
            }
        }

        private void LessonToolbarDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous toolbar view model before taking the new one, so only the
            // current context can open the dialog.
            if (_isHookedUp && _lessonRecordingVM != null)
            {
                _lessonRecordingVM.ShowLessonDialog -= HandleShowLessonDialog;
                _isHookedUp = false;
            }
            _lessonRecordingVM = LessonToolbar.DataContext as IAnalysisLessonRecordingVM;
            if (_lessonRecordingVM != null)
            {
                if (!_isHookedUp)
                {
                    _lessonRecordingVM.ShowLessonDialog += HandleShowLessonDialog;
                    _isHookedUp = true;
                }
            }
        }

        private void HandleShowLessonDialog()
        {
            // DialogActive stays true for the whole ShowDialog call, which blocks until the
            // preview closes; the dialog is disposed before the flag is cleared.
            _lessonRecordingVM.DialogActive = true;

            using (var dialog = new LessonPreviewDialog()
                            {
                                Owner = Window.GetWindow(this),
                                DataContext = _lessonRecordingVM.LessonDialog
                            })
            {
                dialog.ShowDialog();
            }

            _lessonRecordingVM.DialogActive = false;
        }

        private void ListBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            CheckIfAlreadySelected(sender, e);
        }

        private void CheckIfAlreadySelected(object sender, MouseEventArgs e)
        {
            var box = (ItemsControl)sender;
            var clickedItem = GetElementFromPoint(box, e.GetPosition(box));
            if (clickedItem != null)
            {
                // Only a click on a student item selects it and unchecks the toggle, which closes
                // the popup through GolferUnchecked.
                if (clickedItem is IStudentVM)
                {
                    StudentsListBox.SelectedItem = clickedItem;
                    SwitchGolferButton.IsChecked = false;
                }
            }
        }

        private static object GetElementFromPoint(ItemsControl box, Point point)
        {
            // Hit tests at the point, then walks up the visual tree from the hit visual. It
            // returns the data item of the first item container it meets, or null once it reaches
            // the list itself.
            var hitResult = VisualTreeHelper.HitTest(box, point);
            UIElement element = null;
            if (hitResult != null)
            {
                element = hitResult.VisualHit as UIElement;
            }

            if (element != null)
            {
                while (true)
                {
                    if (element == box)
                    {
                        return null;
                    }

                    var item = box.ItemContainerGenerator.ItemFromContainer(element);
                    // ItemFromContainer returns DependencyProperty.UnsetValue for elements that
                    // are not item containers, so the walk moves on to the parent.
                    if (!item.Equals(DependencyProperty.UnsetValue))
                    {
                        return item;
                    }
                    element = (UIElement)VisualTreeHelper.GetParent(element);
                }
            }
            return null;
        }

        private void GolferChecked(object sender, RoutedEventArgs e)
        {
            StudentListPopup.IsOpen = true;
            SearchTextBox.Focus();
        }

        private void GolferUnchecked(object sender, RoutedEventArgs e)
        {
            StudentListPopup.IsOpen = false;
        }

        private void UploadProgressButtonClick(object sender, RoutedEventArgs e)
        {
            using (var dialog = new TasksProgressDialog()
                            {
                                Owner = Window.GetWindow(this),
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                DataContext = ViewModelLocator.ViewModel.Tasks
                            })
            {
                dialog.ShowDialog();
            }
        }

        private void RequestAttentionStoryboardCompleted(object sender, EventArgs e)
        {
            // Requires a bound IAnalysisVM; _vm is null when the DataContext is not one.
            _vm.Tasks.RequestAttentionCompleted();
        }
    }
}
