/*
 * Exposes seven strength-activity feature flags as boolean observables driven from a license. Each
 * flag is a private BehaviorSubject starting at false. SubscribeFlags pairs every subject with its
 * FlagStrengthActivityEnum key and the license's feature set through SetBooleanFeature. Dispose
 * releases all seven subjects, at most once, under a lock.
 */
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

public sealed class StrengthActivityFlagsModel : IStrengthActivityFlagsModel
{
    /// <summary>
    /// Because a BehaviorSubject replays its current value, subscribers that attach before
    /// SubscribeFlags receive false immediately.
    /// </summary>
    private readonly BehaviorSubject<bool> _isIsometricMidThighPullEnabled = new(false);
    private readonly BehaviorSubject<bool> _isPlyoPushUpEnabled = new(false);
    private readonly BehaviorSubject<bool> _isPushUpEnabled = new(false);
    private readonly BehaviorSubject<bool> _isSquatEnabled = new(false);
    private readonly BehaviorSubject<bool> _isDeadliftEnabled = new(false);
    private readonly BehaviorSubject<bool> _isCleanEnabled = new(false);
    private readonly BehaviorSubject<bool> _isSnatchEnabled = new(false);

    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    /// <summary>
    /// Returned as IObservable so consumers get only the subscribe side.
    /// </summary>
    public IObservable<bool> IsIsometricMidThighPullEnabled => _isIsometricMidThighPullEnabled;

    public IObservable<bool> IsPlyoPushUpEnabled => _isPlyoPushUpEnabled;

    public IObservable<bool> IsPushUpEnabled => _isPushUpEnabled;

    public IObservable<bool> IsSquatEnabled => _isSquatEnabled;

    public IObservable<bool> IsDeadliftEnabled => _isDeadliftEnabled;

    public IObservable<bool> IsCleanEnabled => _isCleanEnabled;

    public IObservable<bool> IsSnatchEnabled => _isSnatchEnabled;

    public void SubscribeFlags(
        MotionCatalystLicense license)
    {
        // Every call passes false as the third argument, and no product or branding check is made
        // for strength flags. The license must not be null, since each call reads
        // license.Features.
        _isIsometricMidThighPullEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.IsometricMidThighPull,
            false);
        _isPlyoPushUpEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.PlyoPushUp,
            false);
        _isPushUpEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.PushUp,
            false);
        _isSquatEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.Squat,
            false);
        _isDeadliftEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.Deadlift,
            false);
        _isCleanEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.Clean,
            false);
        _isSnatchEnabled.SetBooleanFeature(
            license.Features,
            FlagStrengthActivityEnum.Snatch,
            false);
    }

    public void Dispose()
    {
        // This serializes Dispose calls. The scope returned by EnterScope releases the lock when
        // the using block ends, including on the early return.
        using (_syncRoot.EnterScope())
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                _isIsometricMidThighPullEnabled?.Dispose();
                _isPlyoPushUpEnabled?.Dispose();
                _isPushUpEnabled?.Dispose();
                _isSquatEnabled?.Dispose();
                _isDeadliftEnabled?.Dispose();
                _isCleanEnabled?.Dispose();
                _isSnatchEnabled?.Dispose();
            }
            finally
            {
                // Marked disposed in finally, so repeat calls still return early even if a
                // subject's Dispose throws.
                _isDisposed = true;
            }
        }
    }
}
