using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Windows;
using System.Windows.Threading;

namespace MelraLin.WpfFramework.Managers;

/// <summary>
/// Manages the binding of a data context to a window.
/// This has to be separated because the window is the one throwing the event
/// for whether or not its initialized, so we need to connect the data context
/// to the *window* we use to show it rather than the inner control
/// </summary>
public sealed class WindowDataContextHelper<TWindow, TDataContext>
    : IDisposable
    where TWindow : Window, IBindWindow<TDataContext>
    where TDataContext : class
{
    /// <summary>
    /// The helper subscribes to this window's events and must be disposed to release those
    /// subscriptions.
    /// </summary>
    private readonly TWindow _window;
    private bool _isDisposed;

    public WindowDataContextHelper(TWindow window, TDataContext dataContext)
    {
        _window = window;
        _window.Loaded += OnLoaded;
        _window.Closed += OnClosed;

        // A null context skips binding; a later DataContext change can still bind one.
        if (dataContext != null) InternalBind(dataContext);
        // Subscribed after the initial bind so setting DataContext inside InternalBind does not
        // re-enter the handler.
        _window.DataContextChanged += HandleDataContextChanged;
    }

    public void Dispose()
    {
        // Idempotent; the flag is set in finally so a throwing unbind does not allow a second
        // attempt.
        if (_isDisposed) return;

        try
        {
            _window.Loaded -= OnLoaded;
            _window.Closed -= OnClosed;
            _window.DataContextChanged -= HandleDataContextChanged;

            if (ViewModel != null)
            {
                InternalUnbind();
                ViewModel = null;
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        // A null new value only unbinds, because InternalBind returns after clearing the current
        // VM.
        // Detached while binding so the DataContext writes in InternalBind do not re-enter here.
        _window.DataContextChanged -= HandleDataContextChanged;
        try
        {
            InternalBind((TDataContext)args.NewValue);
        }
        finally
        {
            _window.DataContextChanged += HandleDataContextChanged;
        }
    }

    public TDataContext? ViewModel { get; private set; }

    private void DialogVMOnCloseDialog()
    {
        // Close must run on the window's dispatcher; Invoke blocks the requesting thread until it
        // does.
        _window.Dispatcher.Invoke(() =>
        {
            Log.Present.Debug($"Closing window [{_window.GetType()} - \"{_window.Title}\"].");
            _window.Close(); // For some reason this will not work on a different thread
        });
    }

    private void InternalBind(TDataContext newVm)
    {
        Log.Present.Trace($"Bind to vm [{GetTypeNameOrDefaultString(newVm)}] for window [{_window.GetType().Name}]");

        // Always unbinds first, so dialog events are never subscribed twice when the same or
        // another VM is bound.
        InternalUnbind(); // Unbind current

        ViewModel = newVm;
        if (newVm == null) return;

        _window.Bind(newVm); // Inject View Model
        _window.DataContext = newVm;

        // Dialog VMs can veto closing through OnClosing and can ask for the window to close
        // through CloseDialog.
        if (newVm is IDialogVM difVm)
        {
            _window.Closing += difVm.OnClosing;
            difVm.CloseDialog += DialogVMOnCloseDialog;
        }
    }

    private void InternalUnbind()
    {
        var vm = ViewModel;
        if (vm == null) return;

        Log.Present.Trace(
            $"Unbind vm [{GetTypeNameOrDefaultString(vm)}] for window [{_window.GetType().Name}]");

        // Handlers are removed before Unbind so a closing window no longer routes events to the
        // old VM.
        if (vm is IDialogVM difVm)
        {
            _window.Closing -= difVm.OnClosing;
            difVm.CloseDialog -= DialogVMOnCloseDialog;
        }

        try
        {
            _window.Unbind(vm);
            _window.DataContext = null;
        }
        catch (NullReferenceException)
        {
            // While things seem to work, the XAML designer throws a null reference exception
        }
        finally
        {
            // Cleared even when Unbind throws, so the helper never keeps a half-unbound VM.
            ViewModel = null;
        }
    }

    private void OnClosed(object? sender, EventArgs eventArgs)
    {
        var vm = ViewModel;
        if (vm == null) return;

        // Dialog VMs stay bound after closing and are only told the dialog is gone; other VMs are
        // unbound on close.
        if (vm is IDialogVM dialogVM)
            dialogVM.NotifyDialogLoaded(false);
        else
            InternalUnbind();
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        (ViewModel as IDialogVM)?.NotifyDialogLoaded(true);
    }

    private static string GetTypeNameOrDefaultString(object obj)
    {
        return obj?.GetType().Name ?? "(null)";
    }
}
