/*
 * Carries the downloadable-recording promotion view model, fixed at construction, to whoever shows
 * it.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.Content;

public sealed class PromoteDownloadableRecordingEventArgs
{
    public IPromoteDownloadableRecordingVM ViewModel { get; }

    public PromoteDownloadableRecordingEventArgs(IPromoteDownloadableRecordingVM viewModel)
    {
        ViewModel = viewModel;
    }
}
