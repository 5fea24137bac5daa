using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

/// <summary>
/// The default implementation of the IBalanceActivityFlagsModel interface.
/// </summary>
public sealed class BalanceActivityFlagsModel : IBalanceActivityFlagsModel
{
    /// <summary>
    /// This field tells us whether we should include the static balance activity.
    /// </summary>
    private readonly BehaviorSubject<bool> _isStaticBalanceEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include the upper body plank activity.
    /// </summary>
    private readonly BehaviorSubject<bool> _isUpperBodyPlankEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include the dynamic balance activity.
    /// </summary>
    private readonly BehaviorSubject<bool> _isDynamicBalanceEnabled = new(false);

    /// <summary>
    /// This field tells us whether we should include the drop landing activity.
    /// </summary>
    private readonly BehaviorSubject<bool> _issDropLandingEnabled = new(false);

    /// <summary>
    /// Flags whether or not we have been disposed of.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// The lock used to protect access to the _isDisposed field.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <inheritdoc />
    public IObservable<bool> IsStaticBalanceEnabled => _isStaticBalanceEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsUpperBodyPlankEnabled => _isUpperBodyPlankEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsDynamicBalanceEnabled => _isDynamicBalanceEnabled;

    /// <inheritdoc />
    public IObservable<bool> IsDropLandingEnabled => _issDropLandingEnabled;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Balance activities have no product or branding default, so each is off unless the
        // licence feature enables it.
        _isStaticBalanceEnabled.SetBooleanFeature(license.Features, FlagBalanceActivityEnum.IncludeStaticBalance, defaultValue: false);
        _isUpperBodyPlankEnabled.SetBooleanFeature(license.Features, FlagBalanceActivityEnum.IncludeUpperBodyPlank, defaultValue: false);
        _isDynamicBalanceEnabled.SetBooleanFeature(license.Features, FlagBalanceActivityEnum.IncludeDynamicBalance, defaultValue: false);
        _issDropLandingEnabled.SetBooleanFeature(license.Features, FlagBalanceActivityEnum.IncludeDropLanding, defaultValue: false);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Taking the lock keeps a second concurrent Dispose from disposing the subjects again.
        using var lockScope = _syncRoot.EnterScope();
        if (_isDisposed) return;
        
        try
        {
            // The fields are readonly and set at construction, so the null-conditional calls never
            // skip a dispose.
            _isStaticBalanceEnabled?.Dispose();
            _isUpperBodyPlankEnabled?.Dispose();
            _isDynamicBalanceEnabled?.Dispose();
            _issDropLandingEnabled?.Dispose();
        }
        finally
        {
            // Set in finally so that a throw while disposing still marks the model disposed.
            _isDisposed = true;
        }
    }
}
