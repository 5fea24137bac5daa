/*
 * Lists students or groups, keeps the selected entry scrolled into view, and maps Ctrl+A to the
 * view model's select-all command. Binding follows the DataContext. The old model is unbound,
 * which unsubscribes it and calls its Close inside a profiling span. The new model is bound, which
 * scrolls to its current selection and subscribes to its ScrollIntoView event. Dispose unbinds the
 * current model and then disposes the embedded StudentMediaControl, only once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MelraLin.WpfFramework.Behaviors;
using MelraLin.WpfFramework.Managers;
using Microsoft.Win32;
using TelnoRen.ViewModel.Interfaces;
using Ookii.Dialogs.Wpf;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using MelraLin.Utils.Profiling;
using IStudentOrGroupVM = TelnoRen.ViewModel.Interfaces.Users.IStudentOrGroupVM;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for SwingExplorerUserControl.xaml
/// </summary>
public sealed partial class SwingExplorerUserControl : UserControl, IBindUserControl<ISwingExplorerVM>, IDisposable
{
    private ISwingExplorerVM? _vm;
    private bool _isDisposed;

    public SwingExplorerUserControl()
    {
        InitializeComponent();
        // The search box gets keyboard focus as soon as the control is built.
        SearchTextBox.Focus();

        DataContextChanged += HandleDataContextChanged;
        PreviewKeyDown += OnPreviewKeyDown;

        if (DataContext is ISwingExplorerVM vm)
            Bind(vm);
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Modifiers must be exactly Control, so Ctrl+Shift+A does not match.
        if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
        {
            // The DataContext is read here rather than _vm, so this works from the current context
            // whether or not Bind ran.
            if (DataContext is ISwingExplorerVM vm)
            {
                // canExec is null when no command exists, so the check below treats a missing
                // command like one that cannot execute.
                var canExec = vm.SelectAllVisibleCommand?.CanExecute(null);

                if (canExec == true)
                {
                    vm.SelectAllVisibleCommand.Execute(null);
                    // The key is marked handled only when the command ran; otherwise it carries on
                    // to other handlers.
                    e.Handled = true;
                }
            }
        }
    }
   
    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ISwingExplorerVM oldVM)
            Unbind(oldVM);

        if (e.NewValue is ISwingExplorerVM newVM)
            Bind(newVM);
    }

    public void Bind(ISwingExplorerVM newValue)
    {
        if (_vm != null) throw new ArgumentException("_vm is not null");

        _vm = newValue;

        if (_vm != null)
        {
            // When nothing is selected, no scrolling is done at bind time.
            if(_vm.SelectedStudentOrGroup != null)
            {
                StudentListBox.ScrollIntoView(_vm.SelectedStudentOrGroup); // current sort order or filter may hide
            }

            _vm.ScrollIntoView += LibraryVMScrollIntoView;
        }
    }

    public void Unbind(ISwingExplorerVM oldValue)
    {
        if (_vm != null && _vm != oldValue) throw new ArgumentException("vm argument is not same as already bound vm");

        if (_vm != null)
        {
            _vm.ScrollIntoView -= LibraryVMScrollIntoView;
            // The Close call is timed under a profiler span named after the view model.
            using (DotNetProfiler.Span("SwingExplorerVM.Unbind()"))
            {
                _vm.Close(); // hack to do stuff like serialize the settings  (alt wait until destructor is run)!
            }
        }

        _vm = null;
    }

    /// <summary>
    /// The argument is ignored; the list scrolls to the model's current SelectedStudentOrGroup.
    /// </summary>
    private void LibraryVMScrollIntoView(IStudentOrGroupVM studentOrGroupVM)
    {
        // using BeginInvoke because the list may not be updated leading to a silent no-op
        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
        {
          // The model may have been unbound before this queued action runs, so it is checked
          // again.
          if (_vm != null)
              StudentListBox.ScrollIntoView(_vm.SelectedStudentOrGroup);
        }));
    }

    /// <summary>
    /// Shows the hand cursor over the video grid.
    /// </summary>
    private void VideoGridQueryCursor(object sender, QueryCursorEventArgs e)
    {
        e.Cursor = Cursors.Hand;
    }
    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_isDisposed) return;

        try
        {
            ((IBindUserControl<ISwingExplorerVM>)this).Unbind(_vm);

            // The embedded media control is disposed after this control's own model has been
            // released.
            StudentMediaControl.Dispose();
        }
        finally
        {
            // Set in finally, so a failure above is not retried on a later Dispose.
            _isDisposed = true;
        }
    }
}
