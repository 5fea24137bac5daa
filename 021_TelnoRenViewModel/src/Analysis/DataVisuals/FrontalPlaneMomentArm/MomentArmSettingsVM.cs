/*
 * Exposes five boolean settings from a force vector settings model as bindable properties. The
 * constructor turns each model observable into an ObservableAsPropertyHelper, and each property
 * getter reads that helper's latest value. The three toggle setters forward the new value to the
 * model's matching Set method and raise PropertyChanged. Dispose disposes the _subscriptions group
 * and then each helper in turn. It runs only once because of the _isDisposed flag.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;

public sealed class MomentArmSettingsVM : ReactiveObject, IMomentArmSettingsVM, IDisposable
{
    #region Public Properties

    public bool ShowMomentArm
    {
        get => _showMomentArmProp.Value;
        // The setter only forwards the value to the model and raises PropertyChanged. The getter
        // returns the new value only after the model's ShowMomentArm observable emits it into
        // _showMomentArmProp.
        set
        {
            _settingsModel.SetShowMomentArm(value);
            this.RaisePropertyChanged();
        }
    }

    public bool ShowLineOfAction
    {
        get => _showLineOfActionProp.Value;
        set
        {
            _settingsModel.SetShowLineOfAction(value);
            this.RaisePropertyChanged();
        }
    }

    public bool ShowDistanceLabel
    {
        get => _showDistanceLabelProp.Value;
        set
        {
            _settingsModel.SetShowDistanceLabel(value);
            this.RaisePropertyChanged();
        }
    }

    public bool IsDataAvailable => _isDataAvailableProp.Value;

    public bool CanShowMomentArm => _canShowMomentArmProp.Value;

    #endregion Public Properties

    #region Private Fields

    private readonly IForceVectorSettingsModel _settingsModel;
    
    private readonly ObservableAsPropertyHelper<bool> _isDataAvailableProp;
    private readonly ObservableAsPropertyHelper<bool> _canShowMomentArmProp;
    private readonly ObservableAsPropertyHelper<bool> _showMomentArmProp;
    private readonly ObservableAsPropertyHelper<bool> _showLineOfActionProp;
    private readonly ObservableAsPropertyHelper<bool> _showDistanceLabelProp;

    private readonly DisposableGroup _subscriptions = new();
    private bool _isDisposed;

    #endregion Private Fields

    /// <summary>
    /// Each model observable feeds one helper, whose Value backs the property of the same name.
    /// IsDataAvailable and CanShowMomentArm have no setter, so they change only through the model.
    /// </summary>
    public MomentArmSettingsVM(IForceVectorSettingsModel settingsModel)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

        _isDataAvailableProp = _settingsModel.IsDataAvailable
            .ToProperty(this, vm => vm.IsDataAvailable)
            .AddTo(_subscriptions);

        _canShowMomentArmProp = _settingsModel.CanShowMomentArm
            .ToProperty(this, vm => vm.CanShowMomentArm)
            .AddTo(_subscriptions);

        _showMomentArmProp = _settingsModel.ShowMomentArm
            .ToProperty(this, vm => vm.ShowMomentArm)
            .AddTo(_subscriptions);

        _showLineOfActionProp = _settingsModel.ShowLineOfAction
            .ToProperty(this, vm => vm.ShowLineOfAction)
            .AddTo(_subscriptions);

        _showDistanceLabelProp = _settingsModel.ShowDistanceLabel
            .ToProperty(this, vm => vm.ShowDistanceLabel)
            .AddTo(_subscriptions);
    }

    public void Dispose()
    {
        // The flag makes repeated calls return at once. The catch discards any exception thrown
        // while disposing, so Dispose never throws.
        if (_isDisposed)
            return;

        _isDisposed = true;

        try
        {
            _subscriptions.Dispose();
            _isDataAvailableProp.Dispose();
            _canShowMomentArmProp.Dispose();
            _showMomentArmProp.Dispose();
            _showLineOfActionProp.Dispose();
            _showDistanceLabelProp.Dispose();
        }
        catch (Exception) { }
    }
}
