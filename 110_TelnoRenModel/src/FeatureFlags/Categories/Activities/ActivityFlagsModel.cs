using System.Reactive.Linq;
using MelraLin.DomainModel.Core;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags.Categories.Activities;
 
/// <summary>
/// Default implementation of the IActivityFlagsModel interface that aggregates feature flag models for all supported
/// activity types within the TelnoRen application.
/// </summary>
/// <remarks>
/// Use this class to manage and access feature flags for golf, baseball, softball, balance, jump, other, ski, and
/// strength activities as a unified model. The class supports subscribing to license changes and updating all activity
/// flag models accordingly, and ensures thread safety for disposal operations.
/// </remarks>
public sealed class ActivityFlagsModel : IActivityFlagsModel
{
    /// <summary>
    /// Flags whether or not we have been disposed of.
    /// </summary>
    private bool _isDisposed;
    
    /// <summary>
    /// The lock used to protect access to the _isDisposed field.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <inheritdoc cref="IActivityFlagsModel.Golf" />
    public IGolfActivityFlagsModel Golf { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Baseball" />
    public IBaseballActivityFlagsModel Baseball { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Softball" />
    public ISoftballActivityFlagsModel Softball { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Balance" />
    public IBalanceActivityFlagsModel Balance { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Jump" />
    public IJumpActivityFlagsModel Jump { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Other" />
    public IOtherActivityFlagsModel Other { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Ski" />
    public ISkiActivityFlagsModel Ski { get; set; }

    /// <inheritdoc cref="IActivityFlagsModel.Strength" />
    public IStrengthActivityFlagsModel Strength { get; set; }

    /// <summary>
    /// Initialzies a new instance of the ActivityFlagsModel class with the specified feature flag models for each supported activity.
    /// </summary>
    /// <param name="golf">The feature flag model that determines which golf-related activities are available and their associated settings.</param>
    /// <param name="baseball">The feature flag model that determines which baseball-related activities are available and their associated settings.</param>
    /// <param name="softball">The feature flag model that determines which softball-related activities are available and their associated settings.</param>
    /// <param name="balance">The feature flag model that determines which balance-related activities are available and their associated settings.</param>
    /// <param name="jump">The feature flag model that determines which jump-related activities are available and their associated settings.</param>
    /// <param name="other">The feature flag model that determines which other activities are available and their associated settings.</param>
    /// <param name="ski">The feature flag model that determines which ski-related activities are available and their associated settings.</param>
    /// <param name="strength">The feature flag model that determines which strength-related activities are available and their associated settings.</param>
    public ActivityFlagsModel(IGolfActivityFlagsModel golf, IBaseballActivityFlagsModel baseball, ISoftballActivityFlagsModel softball, IBalanceActivityFlagsModel balance, IJumpActivityFlagsModel jump, IOtherActivityFlagsModel other, ISkiActivityFlagsModel ski, IStrengthActivityFlagsModel strength)
    {
        Golf = golf;
        Baseball = baseball;
        Softball = softball;
        Balance = balance;
        Jump = jump;
        Other = other;
        Ski = ski;
        Strength = strength;
    }

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // The child models are not checked for disposal themselves, so this guard stops a licence
        // update from reaching subjects that Dispose has already released.
        if (_isDisposed) return;
        
        // Each child reads its own flags from the same licence, and golf and baseball derive their
        // defaults from its products and branding.
        Golf.SubscribeFlags(license);
        Baseball.SubscribeFlags(license);
        Softball.SubscribeFlags(license);
        Balance.SubscribeFlags(license);
        Jump.SubscribeFlags(license);
        Other.SubscribeFlags(license);
        Ski.SubscribeFlags(license);
        Strength.SubscribeFlags(license);
    }

    /// <summary>
    /// Determines whether the specified activity is enabled based on the current feature flag values of the
    /// activity models.
    /// </summary>
    /// <param name="license">The license the feature flags were read from.</param>
    /// <param name="activity">The activity to check against the feature flag settings.</param>
    /// <returns>true if the specified activity is enabled according to the feature flags; otherwise, false, also when the
    /// activity is not supported.</returns>
    public bool CheckActivityFeatureFlag(MotionCatalystLicense license, ActivityEnum activity)
    {
        // The license argument is not read; each answer comes from the value the child model last
        // published, so SubscribeFlags must have run first or the initial false is returned.
        return activity switch
        {
            ActivityEnum.Freemovement => Other.IsFreeMovementEnabled.Latest().FirstOrDefault(),
            ActivityEnum.SkiingComprehensive => Ski.IsSkiJumpEnabled.Latest().FirstOrDefault(),

            ActivityEnum.MaxVelocity => Golf.IsGolfSwingEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Putting => Golf.IsGolfPuttEnabled.Latest().FirstOrDefault(),
            ActivityEnum.HittingDrill => Golf.IsGolfDrillEnabled.Latest().FirstOrDefault(),

            ActivityEnum.Batting => Baseball.IsBaseballBattingEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Throwing => Baseball.IsBaseBallPitchingEnabled.Latest().FirstOrDefault(),

            ActivityEnum.BattingSoftball => Softball.IsSoftballBattingEnabled.Latest().FirstOrDefault(),
            ActivityEnum.ThrowingSoftball => Softball.IsSoftballPitchingEnabled.Latest().FirstOrDefault(),

            ActivityEnum.CounterMovement6Axis => Jump.IsCounterMovementJumpEnabled.Latest().FirstOrDefault(),
            ActivityEnum.RepeatedHops => Jump.IsRepeatedHopsEnabled.Latest().FirstOrDefault(),
            ActivityEnum.SquatJump => Jump.IsSquatJumpEnabled.Latest().FirstOrDefault(),
            ActivityEnum.LoadedJumps => Jump.IsLoadedJumpsEnabled.Latest().FirstOrDefault(),
            ActivityEnum.DropJump => Jump.IsDropJumpEnabled.Latest().FirstOrDefault(),
            ActivityEnum.LateralBoundOnOff => Jump.IsLateralBoundOnOffEnabled.Latest().FirstOrDefault(),
            ActivityEnum.LateralBoundOnOffOn => Jump.IsLateralBoundOnOffOnEnabled.Latest().FirstOrDefault(),
            ActivityEnum.LateralBoundOffOnOff => Jump.IsLateralBoundOffOnOffEnabled.Latest().FirstOrDefault(),

            ActivityEnum.Squat => Strength.IsSquatEnabled.Latest().FirstOrDefault(),
            ActivityEnum.IsoMTP => Strength.IsIsometricMidThighPullEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Pushup => Strength.IsPushUpEnabled.Latest().FirstOrDefault(),
            ActivityEnum.MedicineBallPushup => Strength.IsPlyoPushUpEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Deadlift => Strength.IsDeadliftEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Clean => Strength.IsCleanEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Snatch => Strength.IsSnatchEnabled.Latest().FirstOrDefault(),

            ActivityEnum.StaticBalance => Balance.IsStaticBalanceEnabled.Latest().FirstOrDefault(),
            ActivityEnum.DynamicBalance => Balance.IsDynamicBalanceEnabled.Latest().FirstOrDefault(),
            ActivityEnum.Plank => Balance.IsUpperBodyPlankEnabled.Latest().FirstOrDefault(),
            ActivityEnum.DropLanding => Balance.IsDropLandingEnabled.Latest().FirstOrDefault(),
            _ => false
        };
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The lock makes concurrent Dispose calls run one at a time, so the children are disposed
        // only once.
        using var lockScope = _syncRoot.EnterScope();
        if (_isDisposed) return;
        
        try
        {
            // Children are disposed in a fixed order; if one throws, the rest are skipped but the
            // model is still marked disposed.
            Golf.Dispose();
            Baseball.Dispose();
            Softball.Dispose();
            Balance.Dispose();
            Jump.Dispose();
            Other.Dispose();
            Ski.Dispose();
            Strength.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
