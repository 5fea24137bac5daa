/*
 * Opens a single non-modal take analysis window when a ShowTakeAnalysisWindow message arrives.
 * Register subscribes to the messenger and places the matching unregister in the composite
 * disposable, so Dispose undoes it. Messages that arrive while the window is open are ignored.
 * Closing the window detaches the handler, disposes its view model and clears the reference, so a
 * later message can open a fresh one.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.Utils.Rx;
using MotionCatalyst.Present.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces.Windows;
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Present.Workflow
{
    public class ShowTakeAnalysisWindowOnMessage : IWorkflowRule
    {
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        private readonly Func<ITakeAnalysisWindowVM> _getVm;
        private readonly IMessenger _messenger;

        /// <summary>
        /// Holds the open window, or null when none is open. It is the guard against duplicate
        /// windows.
        /// </summary>
        private TakeAnalysisWindow _window;

        public ShowTakeAnalysisWindowOnMessage(IMessenger messenger, IWorkModel workModel, ISchedulers schedulers,
            Func<ITakeAnalysisWindowVM> getVm)
        {
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _getVm = getVm ?? throw new ArgumentNullException(nameof(getVm));
        }

        public void Dispose()
        {
            _cd.Dispose();
        }

        public void Register()
        {
            _messenger.Register<ShowTakeAnalysisWindow>(this, HandleShowTakeAnalysisWindow);
            // Calling Register twice adds two unregister actions.
            _cd.Add(Disposable.Create(() => { _messenger.Unregister<ShowTakeAnalysisWindow>(this); }));
        }

        private void HandleShowTakeAnalysisWindow(ShowTakeAnalysisWindow obj)
        {
            if (_window != null)
            {
                Log.Present.Debug("Window is already open.");
                return;
            }

            // A fresh view model is made for each opening and is disposed in OnClosed.
            var vm = _getVm();

            _window = new TakeAnalysisWindow
            {
                Owner = System.Windows.Application.Current.MainWindow,
                DataContext = vm
            };
            // The handler is attached to Closing, so cleanup runs as the window starts closing.
            _window.Closing += OnClosed;
            _window.Show();
            Log.Present.Info("Showing window.");
        }

        private void OnClosed(object sender, EventArgs eventArgs)
        {
            Log.Present.Debug("Window closed, disposing VM.");

            // If the sender is not the expected type, _window stays set, and later messages keep
            // being ignored.
            if (!(sender is TakeAnalysisWindow window))
            {
                Log.Present.Error(FormattableStringFactory.Create("Expected type [{0}], but got [{1}]",
                    typeof(TakeAnalysisWindow), sender.GetType()));
                return;
            }

            if (_window != null) _window.Closing -= OnClosed;
            (window.DataContext as ITakeAnalysisWindowVM)?.Dispose();
            // Clearing the reference lets the next message open a new window.
            _window = null;
        }
    }
}
