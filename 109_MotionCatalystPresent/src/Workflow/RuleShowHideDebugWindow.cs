/*
 * Workflow rule that shows or hides the debug viewer window in response to
 * MessageShowHideDebugWindow messages. A Ctrl+Shift+D shortcut in any window sends such a message.
 * Register wires both sources, and either one acts only while EnableDebugViewer is set. The window
 * is created on demand with a view model from the factory, is hidden rather than closed when
 * toggled off, and is forgotten when the user closes it, so the next show creates a new one.
 * Dispose unregisters from the messenger and disposes the window wrappers collected in the group.
 */
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using MessageShowHideDebugWindow = TelnoRen.Model.Interfaces.Messages.MessageShowHideDebugWindow;

namespace MotionCatalyst.Present.Workflow;

public sealed class RuleShowHideDebugWindow : IWorkflowRule
{
    private readonly DisposableGroup _cds = [];
    private readonly Func<IDebugViewerVM> _getVm;
    private readonly DebugSettings _debugSettings;
    private readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
    private WindowManagerWindow<DebugView.DebugViewerWindow, IDebugViewerVM>? _window;

    public RuleShowHideDebugWindow(
        GalaSoft.MvvmLight.Messaging.IMessenger messenger,
        Func<IDebugViewerVM> getVm,
        DebugSettings debugSettings)
    {
        _messenger = messenger;
        _getVm = getVm;
        _debugSettings = debugSettings;
    }

    public void Dispose()
    {
        _cds.Dispose();
    }

    public void Register()
    {
        _messenger.Register<MessageShowHideDebugWindow>(this, OnMessage);
        _cds.Add(Disposable.Create(() => _messenger.Unregister(this)));
        
        // Register application-level key binding to listen for Ctrl+Shift+D
        // to show/hide the developer debug window.
        EventManager.RegisterClassHandler(typeof(Window), Window.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!_debugSettings.EnableDebugViewer)
        {
            return;
        }

        if (e.Key != Key.D)
        {
            return;
        }

        // Exact equality, so Ctrl+Shift+Alt+D does not match.
        bool areControlAndShiftDown = e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift);
        if (!areControlAndShiftDown)
        {
            return;
        }

        // The message carries a toggle: a shown window becomes hidden and a hidden one becomes
        // shown.
        _messenger.Send(new MessageShowHideDebugWindow(
            new MessageShowHideDebugWindow.DoShow(isShown => !isShown)));

        e.Handled = true; // prevent control shortcut from being handled by other windows
    }

    private void OnMessage(MessageShowHideDebugWindow m)
    {
        if (!_debugSettings.EnableDebugViewer)
        {
            return;
        }

        // CurrentDispatcher is the calling thread's dispatcher, so the body runs synchronously on
        // the sender's thread; the window work here relies on messages being sent from the UI
        // thread.
        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
        {
            // A missing window counts as hidden, so the first Ctrl+Shift+D yields shouldShow =
            // true and creates the window; the next press sees it visible and hides it.
            var currentlyShown = _window?.Window.IsVisible ?? false;
            var shouldShow = m.ShouldShow(currentlyShown);

            var windowManager = WindowManager.Instance;

            if (shouldShow)
            {
                // Create window if it doesn't exist or has been closed
                if (_window is null || !_window.Window.IsLoaded)
                {
                    _window = windowManager.CreateChildWindow<DebugView.DebugViewerWindow, IDebugViewerVM>(Application.Current.MainWindow, _getVm());
                    // Disown the window so it isn't closed when the parent window is closed
                    _window.Window.Owner = null;
                    _window.Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    _window.Window.Closed += (_, _) => _window = null;
                    _cds.Add(_window);
                }

                _window.Window.Show();
            }
            else
            {
                _window?.Window.Hide();
            }
        });
    }
}
