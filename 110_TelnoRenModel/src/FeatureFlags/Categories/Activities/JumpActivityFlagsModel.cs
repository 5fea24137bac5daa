/*
 * Exposes eight jump-activity feature flags as boolean observables whose values are driven from a
 * license. Each flag lives in a private BehaviorSubject that starts at false. SubscribeFlags hands
 * every subject, together with the license's feature set and its own FlagJumpsActivityEnum key, to
 * SetBooleanFeature. Dispose ends the object's life by releasing all eight subjects once, under a
 * lock.
 */
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;

public sealed class JumpActivityFlagsModel : IJumpActivityFlagsModel
{
    /// <summary>
    /// A BehaviorSubject keeps its latest value and replays it to each new subscriber, so anyone
    /// who subscribes before SubscribeFlags runs receives false at once.
    /// </summary>
    private readonly BehaviorSubject<bool> _isCounterMovementJumpEnabled = new(false);
    private readonly BehaviorSubject<bool> _isRepeatedHopsEnabled = new(false);

    private readonly BehaviorSubject<bool> _isSquatJumpEnabled = new(false);
    private readonly BehaviorSubject<bool> _isLoadedJumpsEnabled = new(false);
    private readonly BehaviorSubject<bool> _isDropJumpEnabled = new(false);

    private readonly BehaviorSubject<bool> _isLateralBoundOnOffEnabled = new(false);
    private readonly BehaviorSubject<bool> _isLateralBoundOnOffOnEnabled = new(false);
    private readonly BehaviorSubject<bool> _isLateralBoundOffOnOffEnabled = new(false);
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    /// <summary>
    /// Typed as IObservable so consumers see only the subscribe side and cannot push values into
    /// the subject.
    /// </summary>
    public IObservable<bool> IsCounterMovementJumpEnabled => _isCounterMovementJumpEnabled;

    public IObservable<bool> IsRepeatedHopsEnabled => _isRepeatedHopsEnabled;

    public IObservable<bool> IsSquatJumpEnabled => _isSquatJumpEnabled;

    public IObservable<bool> IsLoadedJumpsEnabled => _isLoadedJumpsEnabled;

    public IObservable<bool> IsDropJumpEnabled => _isDropJumpEnabled;

    public IObservable<bool> IsLateralBoundOnOffEnabled => _isLateralBoundOnOffEnabled;

    public IObservable<bool> IsLateralBoundOnOffOnEnabled => _isLateralBoundOnOffOnEnabled;

    public IObservable<bool> IsLateralBoundOffOnOffEnabled => _isLateralBoundOffOnOffEnabled;

    /// <summary>
    /// The license must not be null, because every call reads license.Features. The third argument
    /// is false for all eight flags and is not derived from the license's products or branding.
    /// </summary>
    public void SubscribeFlags(
        MotionCatalystLicense license)
    {
        _isCounterMovementJumpEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.CounterMovementJump,
            false);
        _isRepeatedHopsEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.RepeatedHops,
            false);
        _isSquatJumpEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.SquatJump,
            false);
        _isLoadedJumpsEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.LoadedJumps,
            false);
        _isDropJumpEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.DropJump,
            false);
        _isLateralBoundOnOffEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.LateralBoundOnOff,
            false);
        _isLateralBoundOnOffOnEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.LateralBoundOnOffOn,
            false);
        _isLateralBoundOffOnOffEnabled.SetBooleanFeature(
            license.Features,
            FlagJumpsActivityEnum.LateralBoundOffOnOff,
            false);
    }

    public void Dispose()
    {
        // The lock makes concurrent Dispose calls run one at a time, so the _isDisposed check and
        // the disposals cannot interleave.
        using (_syncRoot.EnterScope())
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                _isCounterMovementJumpEnabled?.Dispose();
                _isRepeatedHopsEnabled?.Dispose();
                _isSquatJumpEnabled?.Dispose();
                _isLoadedJumpsEnabled?.Dispose();
                _isDropJumpEnabled?.Dispose();
                _isLateralBoundOnOffEnabled?.Dispose();
                _isLateralBoundOnOffOnEnabled?.Dispose();
                _isLateralBoundOffOnOffEnabled?.Dispose();
            }
            finally
            {
                // This is set in finally, so later calls return early even if one subject's
                // Dispose throws. In that case the subjects after the failing one are not retried
                // and stay undisposed.
                _isDisposed = true;
            }
        }
    }
}
