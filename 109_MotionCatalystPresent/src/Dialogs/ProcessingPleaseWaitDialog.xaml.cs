/*
 * Switches the wait dialog between a status view and a summary view: the bound view model raises
 * StateChanged, and the handler maps the mode to a visual state name and applies it to LayoutRoot.
 * Any mode other than Status selects Summary.
 */
using System;
using System.Windows;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;
[TemplateVisualState(Name = "Status", GroupName = "ViewMode")]
[TemplateVisualState(Name = "Summary", GroupName = "ViewMode")]
public sealed partial class ProcessingPleaseWaitDialog : CustomWindow, IBindWindow<IProcessingPleaseWaitVM>
{
    public ProcessingPleaseWaitDialog()
    {
        InitializeComponent();
    }

    public void Bind(IProcessingPleaseWaitVM vm)
    {
        vm.StateChanged += OnStateChanged;
    }

    public void Unbind(IProcessingPleaseWaitVM vm)
    {
        vm.StateChanged -= OnStateChanged;
    }

    private void OnStateChanged(WaitDialogViewMode mode)
    {
        // Determine which state to transition into.
        var stateName = mode == WaitDialogViewMode.Status
            ? "Status"
            : "Summary";


        // Queued on the window's dispatcher so the visual state change runs on the UI thread,
        // whatever thread raised the event; a failed change is only logged.
        _ = Dispatcher.BeginInvoke((Action)(() =>
        {
            var success = VisualStateManager.GoToElementState(LayoutRoot, stateName, useTransitions: false);
            if (!success)
            {
                Log.Present.Error("Failed to change element state");
            }
        }));
    }
}
