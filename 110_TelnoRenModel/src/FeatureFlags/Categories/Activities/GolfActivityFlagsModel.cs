using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

/// <summary>
/// Class that provides our default implementation of the <see cref="IGolfActivityFlagsModel"/> interface.
/// </summary>
public sealed class GolfActivityFlagsModel : IGolfActivityFlagsModel
{
    /// <summary>
    /// This field tells us whether we should include a golf swing.
    /// </summary>
    private readonly BehaviorSubject<bool> _isGolfSwingEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include a golf putt.
    /// </summary>
    private readonly BehaviorSubject<bool> _isGolfPuttEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include a golf hitting drill.
    /// </summary>
    private readonly BehaviorSubject<bool> _isGolfDrillEnabled = new(false);

    /// <summary>
    /// Flags whether or not we have been disposed of.
    /// </summary>
    private bool _isDisposed;
    
    /// <summary>
    /// The lock used to protect access to the _isDisposed field.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <inheritdoc />
    public IObservable<bool> IsGolfSwingEnabled => _isGolfSwingEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsGolfPuttEnabled => _isGolfPuttEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsGolfDrillEnabled => _isGolfDrillEnabled;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Golf defaults on for any MotionCapture licence that is not Baseball-branded, Fitness
        // branding included.
        var includeGolf = license.Products.HasFlag(MotionCatalystLicense.LicenseProducts.MotionCapture) && license.Branding != MotionCatalystLicense.LicenseSoftwareBranding.Baseball;

        // All three golf activities share the same default, and a licence feature can still switch
        // any one of them on its own.
        _isGolfSwingEnabled.SetBooleanFeature(license.Features, FlagGolfActivityEnum.IncludeSwing, defaultValue: includeGolf);
        _isGolfPuttEnabled.SetBooleanFeature(license.Features, FlagGolfActivityEnum.IncludePutts, defaultValue: includeGolf);
        _isGolfDrillEnabled.SetBooleanFeature(license.Features, FlagGolfActivityEnum.IncludeDrill, defaultValue: includeGolf);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The lock serialises disposal only; a concurrent SubscribeFlags can still push a value to
        // a subject that is being disposed.
        using var lockScope = _syncRoot.EnterScope();
        if (_isDisposed) return;
        
        try
        {
            _isGolfSwingEnabled?.Dispose();
            _isGolfPuttEnabled?.Dispose();
            _isGolfDrillEnabled?.Dispose();
        }
        finally
        {
            // Set in finally, so the model counts as disposed even if disposing a subject fails.
            _isDisposed = true;
        }
    }
}
