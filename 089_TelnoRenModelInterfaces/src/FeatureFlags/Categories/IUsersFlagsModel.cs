using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for user management features.
/// </summary>
public interface IUsersFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables creation of groups.
    /// </summary>
    IObservableProperty<bool> GroupsCreation { get; }

    /// <summary>
    /// Gets the maximum number of users supported by the license.
    /// </summary>
    IObservableProperty<int> MaxUsers { get; }

    /// <summary>
    /// Enables creating a user from the license data.
    /// </summary>
    IObservableProperty<bool> CreateUserWithLicenseData { get; }
}
