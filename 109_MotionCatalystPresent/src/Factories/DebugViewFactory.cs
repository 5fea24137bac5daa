/*
 * Two factories create and show modeless windows. One shows the debug viewer bound to a supplied
 * view model and reports its closing through a callback. The other shows the test dialog with a
 * new view model built around the given message dialog service.
 */
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Present.Dialogs.Test;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.DebugViewer2;
using TelnoRen.ViewModel.Interfaces.Platform;
using System;

namespace MotionCatalyst.Present.Factories
{
    public sealed class DebugViewFactory : IDebugViewFactory
    {
        public void ShowDebugView(IDebugViewer2VM viewModel, Action onClosing)
        {
            var view = new DebugView2 { DataContext = viewModel };
            // The callback runs whenever Closing is raised and must not be null, or the invoke
            // throws.
            view.Closing += (_, _) => onClosing.Invoke();
            view.Show();
        }
    }

    public sealed class TestDialogFactory : ITestDialogFactory
    {
        public void ShowTestDialog(IMessageDialogService messageDialogService)
        {
            var testDialog = new TestDialog()
            {
                DataContext = new TestDialogVM(messageDialogService)
            };
            testDialog.Show();
        }
    }
}
