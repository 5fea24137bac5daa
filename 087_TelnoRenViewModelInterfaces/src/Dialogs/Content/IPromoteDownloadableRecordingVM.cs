/*
 * Promotion dialog text with download and decline commands. OnUserInteraction notifies
 * subscribers. DisableNextPromotion is a direct call, separate from the commands.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Content;

public interface IPromoteDownloadableRecordingVM
{
    event EventHandler<System.EventArgs> OnUserInteraction;

    string HeaderText { get; }

    string DescriptionText { get; }

    string DetailsText { get; }

    ICommand DownloadCommand { get; }
    ICommand DeclineCommand { get; }

    void DisableNextPromotion();
}
