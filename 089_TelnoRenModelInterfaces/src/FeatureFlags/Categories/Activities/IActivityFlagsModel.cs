using TelnoRen.Licensing.Core;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for activity-related features and capabilities.
/// Controls availability of swing analysis, replay functionality, and video processing tasks.
/// </summary>
public interface IActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Golf activities flags model
    /// </summary>
    IGolfActivityFlagsModel Golf { get; set; }

    /// <summary>
    /// Baseball activities flags model
    /// </summary>
    IBaseballActivityFlagsModel Baseball { get; set; }

    /// <summary>
    /// Softball activities flags model
    /// </summary>
    ISoftballActivityFlagsModel Softball { get; set; }

    /// <summary>
    /// Balance activities flags model
    /// </summary>
    IBalanceActivityFlagsModel Balance { get; set; }

    /// <summary>
    /// Jump activities flags model
    /// </summary>
    IJumpActivityFlagsModel Jump { get; set; }

    /// <summary>
    /// Other activities flags model
    /// </summary>
    IOtherActivityFlagsModel Other { get; set; }

    /// <summary>
    /// Ski activities flags model
    /// </summary>
    ISkiActivityFlagsModel Ski { get; set; }

    /// <summary>
    /// Strength activities flags model
    /// </summary>
    IStrengthActivityFlagsModel Strength { get; set; }

    /// <summary>
    /// Checks if the activity feature flag is supported.
    /// </summary>
    /// <param name="license">The license containing the activity features</param>
    /// <param name="activity">The activity to check</param>
    /// <returns>True if the activity feature is supported; otherwise, false.</returns>
    bool CheckActivityFeatureFlag(MotionCatalystLicense license, ActivityEnum activity);
}
