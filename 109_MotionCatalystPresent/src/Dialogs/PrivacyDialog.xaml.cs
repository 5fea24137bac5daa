/*
 * Data-sharing consent window: Bind routes both the consent and decline events to one handler that
 * closes the window, and Unbind removes both, so either answer ends the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.DataSharing;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class PrivacyDialog : CustomWindow, IBindWindow<IDataSharingConsentVM>
{
    public PrivacyDialog()
    {
        InitializeComponent();
    }

    public void Bind(IDataSharingConsentVM viewModel)
    {
        viewModel.OnConsent += OnAfterResponse;
        viewModel.OnDecline += OnAfterResponse;
    }

    public void Unbind(IDataSharingConsentVM viewModel)
    {
        viewModel.OnConsent -= OnAfterResponse;
        viewModel.OnDecline -= OnAfterResponse;
    }

    private void OnAfterResponse(object? sender, EventArgs __)
    {
        Close();
    }

    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute hands the URI to the shell, which opens it in the registered browser
        // instead of inside this window; the returned process is discarded.
        _ = Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
        {
            UseShellExecute = true
        });
    }
}
