using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

/// <summary>
/// Class that provides our default implementation for the IBaseballActivityFlagsModel interface.
/// </summary>
public sealed class BaseballFlagsModel : IBaseballActivityFlagsModel
{
    /// <summary>
    /// This field tells us whether we should include a baseball batting.
    /// </summary>
    private readonly BehaviorSubject<bool> _isBaseballBattingEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include a baseball pitching.
    /// </summary>
    private readonly BehaviorSubject<bool> _isBaseballPitchingEnabled = new(false);

    /// <summary>
    /// Flags whether or not we have been disposed of.
    /// </summary>
    private bool _isDisposed;
    
    /// <summary>
    /// The lock used to protect access to the _isDisposed field.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <inheritdoc />
    public IObservable<bool> IsBaseballBattingEnabled => _isBaseballBattingEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsBaseBallPitchingEnabled => _isBaseballPitchingEnabled;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Baseball is on by default only for a MotionCapture licence with Baseball branding; golf
        // uses the opposite branding test, so the two defaults never both hold.
        var includeBaseball = license.Products.HasFlag(MotionCatalystLicense.LicenseProducts.MotionCapture) && license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Baseball;

        // An explicit licence feature overrides the product/branding default in either direction.
        _isBaseballBattingEnabled.SetBooleanFeature(license.Features, FlagBaseballActivityEnum.IncludeBatting, defaultValue: includeBaseball);
        _isBaseballPitchingEnabled.SetBooleanFeature(license.Features, FlagBaseballActivityEnum.IncludePitching, defaultValue: includeBaseball);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposal is serialised by the lock; SubscribeFlags does not take it and has no disposal
        // check.
        using var lockScope = _syncRoot.EnterScope();
        if (_isDisposed) return;
        
        try
        {
            _isBaseballBattingEnabled?.Dispose();
            _isBaseballPitchingEnabled?.Dispose();
        }
        finally
        {
            // Marked disposed even if a subject throws, so a repeat Dispose call returns at once.
            _isDisposed = true;
        }
    }
}
