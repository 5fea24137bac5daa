using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.ViewModel.Interfaces.Dialogs.Content;

namespace TelnoRen.ViewModel.Dialogs.Content;

/// <summary>
/// View model of the dialog that offers the downloadable recordings. The texts come from the
/// current offer of the content service (empty while it loads or when there is none); Download
/// queues the downloads, Decline only closes; the view disables the next promotion on close.
/// </summary>
public sealed class PromoteDownloadableRecordingVM : ReactiveObject, IPromoteDownloadableRecordingVM
{
    private readonly ISettingsModel _settingsModel;
    private readonly IDownloadableRecordingModel _downloadableRecordingModel;
    private string _headerText = string.Empty;
    private string _descriptionText = string.Empty;
    private string _detailsText = string.Empty;

    public PromoteDownloadableRecordingVM(
        ISettingsModel settingsModel,
        IDownloadableRecordingModel downloadableRecordingModel,
        ILicenseService licenseService)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _downloadableRecordingModel = downloadableRecordingModel ?? throw new ArgumentNullException(nameof(downloadableRecordingModel));

        DownloadCommand = ReactiveCommand.CreateFromTask(DownloadAsync);
        DeclineCommand = ReactiveCommand.Create(() => OnUserInteraction?.Invoke(this, EventArgs.Empty));

        _ = LoadOfferAsync();
    }

    /// <inheritdoc/>
    public event EventHandler<EventArgs> OnUserInteraction;

    /// <inheritdoc/>
    public string HeaderText
    {
        get => _headerText;
        private set => this.RaiseAndSetIfChanged(ref _headerText, value);
    }

    /// <inheritdoc/>
    public string DescriptionText
    {
        get => _descriptionText;
        private set => this.RaiseAndSetIfChanged(ref _descriptionText, value);
    }

    /// <inheritdoc/>
    public string DetailsText
    {
        get => _detailsText;
        private set => this.RaiseAndSetIfChanged(ref _detailsText, value);
    }

    /// <inheritdoc/>
    public ICommand DownloadCommand { get; }

    /// <inheritdoc/>
    public ICommand DeclineCommand { get; }

    /// <inheritdoc/>
    public void DisableNextPromotion()
    {
        _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ShowPromoteDownloadableRecording, false);
    }

    private async Task LoadOfferAsync()
    {
        try
        {
            var offer = await _downloadableRecordingModel.GetCurrentPromo();
            if (offer is null)
                return;

            HeaderText = offer.Header ?? string.Empty;
            DescriptionText = offer.Description ?? string.Empty;
            DetailsText = offer.Details ?? string.Empty;
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, "Could not load the downloadable recording offer.");
        }
    }

    /// <summary>
    /// Closes the dialog first, then queues one download task per offered recording (the model
    /// logs its own failures).
    /// </summary>
    private async Task DownloadAsync()
    {
        OnUserInteraction?.Invoke(this, EventArgs.Empty);
        await _downloadableRecordingModel.DownloadContents();
    }
}
