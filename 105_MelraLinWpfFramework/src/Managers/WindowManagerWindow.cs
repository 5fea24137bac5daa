/*
 * Owns one created window and its data context for the window's whole life. The constructor binds
 * the view model through a WindowDataContextHelper, the show methods set a wait cursor and mark
 * dialog view models visible, and Dispose closes the window and releases the helper and callback
 * on the window's dispatcher thread.
 */
using MelraLin.WpfFramework.Controls;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MelraLin.WpfFramework.Managers;

public sealed class WindowManagerWindow<TWindow, TDataContext>
    : IDisposable
    where TWindow : CustomWindow, IBindWindow<TDataContext>
    where TDataContext : class
{
    private readonly TDataContext _dataContext;
    /// <summary>
    /// Cleared on dispose so the callback runs at most once.
    /// </summary>
    private Action? _disposeCallback;
    private WindowDataContextHelper<TWindow, TDataContext>? _bindingHelper;

    public WindowManagerWindow(TWindow window, TDataContext dataContext, Action disposeCallback)
    {
        Window = window;
        _dataContext = dataContext;
        _disposeCallback = disposeCallback;
        _bindingHelper = new WindowDataContextHelper<TWindow, TDataContext>(window, dataContext);
    }

    public TWindow Window { get; }

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
    }

    private void Dispose(bool managed)
    {
        if (!managed)
        {
            _bindingHelper = null;
            _disposeCallback = null;
            return;
        }

        // Both fields are taken and cleared before cleanup, so a repeated Dispose passes nulls and
        // does not dispose the helper or run the callback again.
        var bindingHelper = _bindingHelper;
        var disposeCallback = _disposeCallback;
        _bindingHelper = null;
        _disposeCallback = null;

        // From another thread the cleanup is queued on the window's dispatcher and finishes after
        // Dispose has returned.
        if (!Window.Dispatcher.CheckAccess())
        {
            // Invoke asynchronous since this is called by Dispose
            Window.Dispatcher.BeginInvoke(() =>
            {
                DisposeCore(bindingHelper, disposeCallback);
            });
        }
        else
        {
            DisposeCore(bindingHelper, disposeCallback);
        }
    }

    private void DisposeCore(WindowDataContextHelper<TWindow, TDataContext>? bindingHelper, Action? disposeCallback)
    {
        // The window is closed before the helper is disposed, so its Closed handler still sees the
        // bound view model.
        Window.Close();
        (Window as IDisposable)?.Dispose();

        bindingHelper?.Dispose();
        disposeCallback?.Invoke();
    }

    #endregion

    /// <summary>
    /// Shared by all three show methods, so a modeless Show also marks a dialog view model visible.
    /// </summary>
    private void PrepareShowDialog()
    {
        void CursorCallback(object sender, System.Windows.RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Arrow);
        }

        Window.Loaded += CursorCallback;
        // The wait cursor stays until the window raises Loaded and the local handler sets it back
        // to the arrow.
        Mouse.SetCursor(Cursors.Wait);
        if (_dataContext is IDialogVM dialogVM)
        {
            dialogVM.IsVisible = true;
        }
    }

    public void ShowDialog()
    {
        Log.Present.Info(
            $"Showing dialog [{typeof(TWindow).Name}] with VM [{_dataContext?.GetType().Name ?? "(null)"}].");

        PrepareShowDialog();
        // Blocks until the modal window is closed.
        Window.ShowDialog();
    }

    public Task ShowDialogAsync()
    {
        Log.Present.Info(
            $"Showing dialog [{typeof(TWindow).Name}] with VM [{_dataContext?.GetType().Name ?? "(null)"}].");

        PrepareShowDialog();
        return Window.ShowDialogAsync();
    }

    public void Show()
    {
        Log.Present.Info(
            $"Showing dialog of type [{typeof(TWindow).FullName}] with VM of type [{(_dataContext != null ? _dataContext.GetType().FullName : "(null)")}].");

        PrepareShowDialog();
        // Returns at once, leaving the window modeless.
        Window.Show();
    }
}
