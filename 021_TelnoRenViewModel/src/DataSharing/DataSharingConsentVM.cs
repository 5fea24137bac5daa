using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.ViewModel.Interfaces.DataSharing;

namespace TelnoRen.ViewModel.DataSharing;

/// <summary>
/// View model of the data sharing consent dialog and of the privacy dialog. The answer is kept in
/// the privacy settings (DataSharing.Consented: null = not asked yet, true = opted in, false =
/// opted out), which the data sharing model reads before collecting anything.
/// </summary>
public sealed class DataSharingConsentVM : ReactiveObject, IDataSharingConsentVM
{
    private readonly ISettingsModel _settingsModel;
    private bool _isEnabled;
    private bool _isAccepted;

    public DataSharingConsentVM(ISettingsModel settingsModel, IDataSharingFlagsModel dataSharingFlags)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        ArgumentNullException.ThrowIfNull(dataSharingFlags);

        dataSharingFlags.IsEnabled.Subscribe(v => IsEnabled = v);

        // Consenting needs the acceptance box ticked; declining or stopping is always possible.
        ConsentCommand = ReactiveCommand.Create(
            () => Answer(true),
            this.WhenAnyValue(x => x.IsAccepted, x => x.IsEnabled, (accepted, enabled) => accepted && enabled));
        DeclineCommand = ReactiveCommand.Create(() => Answer(false));
    }

    /// <inheritdoc/>
    public event EventHandler<EventArgs> OnConsent;

    /// <inheritdoc/>
    public event EventHandler<EventArgs> OnDecline;

    /// <inheritdoc/>
    public string ProductName => ProductInformation.ProductName;

    /// <inheritdoc/>
    public bool IsEnabled
    {
        get => _isEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    /// <inheritdoc/>
    public bool IsAccepted
    {
        get => _isAccepted;
        set => this.RaiseAndSetIfChanged(ref _isAccepted, value);
    }

    private bool? Consented => _settingsModel.Privacy.DataSharing?.Consented;

    /// <inheritdoc/>
    public bool ShowNoThankYouOption => Consented == null;

    /// <inheritdoc/>
    public bool ShowConsentOption => Consented != true;

    /// <inheritdoc/>
    public bool ShowStopSharingOption => Consented == true;

    /// <inheritdoc/>
    public ICommand ConsentCommand { get; }

    /// <inheritdoc/>
    public ICommand DeclineCommand { get; }

    private void Answer(bool consented)
    {
        var privacy = _settingsModel.Privacy;
        privacy.DataSharing ??= new DataSharingSettings();
        privacy.DataSharing.Consented = consented;
        privacy.Save();

        this.RaisePropertyChanged(nameof(ShowNoThankYouOption));
        this.RaisePropertyChanged(nameof(ShowConsentOption));
        this.RaisePropertyChanged(nameof(ShowStopSharingOption));

        if (consented)
            OnConsent?.Invoke(this, EventArgs.Empty);
        else
            OnDecline?.Invoke(this, EventArgs.Empty);
    }
}
