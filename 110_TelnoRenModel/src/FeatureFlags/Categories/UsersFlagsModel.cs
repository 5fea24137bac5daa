using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

namespace TelnoRen.Model.FeatureFlags.Categories;

/// <summary>
/// This class provides our default implementation of the <see cref="IUsersFlagsModel"/> interface.
/// </summary>
public sealed class UsersFlagsModel : IUsersFlagsModel
{
    /// <summary>
    /// This field tells us when the GroupsCreation property is set.
    /// </summary>
    private readonly ObservableProperty<bool> _groupsCreation = new(true);

    /// <summary>
    /// This field tells us when the CreateUserWithLicenseData property is set.
    /// </summary>
    private readonly ObservableProperty<bool> _createUserWithLicenseData = new(false);

    /// <summary>
    /// This field tells us when the max users property is set. 
    /// </summary>
    private readonly ObservableProperty<int> _maxUsers = new(int.MaxValue);

    /// <summary>
    /// Flags whether or not the model has been disposed of.
    /// </summary>
    private bool _isDisposed;

    /// <inheritdoc />
    public IObservableProperty<bool> GroupsCreation => _groupsCreation;

    /// <inheritdoc />
    public IObservableProperty<bool> CreateUserWithLicenseData => _createUserWithLicenseData;

    /// <inheritdoc />
    public IObservableProperty<int> MaxUsers => _maxUsers;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Writes after disposal are skipped because the backing properties have already been
        // disposed.
        if (_isDisposed) return;

        _groupsCreation.Value = license.Features.GetBooleanFeature(FlagUsersEnum.GroupsCreation, defaultValue: true);
        // A missing entry reads as 0, which the next line treats as no limit.
        var currentLicenseMaxUsers = license.Features.GetIntegerFeature(FlagUsersEnum.MaxMoCapUsers, defaultValue: 0);
        // Zero or negative means unlimited, so the limit becomes int.MaxValue; for example 5 stays
        // 5, while 0 or -1 becomes int.MaxValue.
        _maxUsers.Value = currentLicenseMaxUsers > 0 ? currentLicenseMaxUsers : int.MaxValue;
        _createUserWithLicenseData.Value = license.Features.GetBooleanFeature(FlagUsersEnum.CreateUserWithLicenseData, defaultValue: false);
    }

    /// <summary>
    /// Clean up all resources claimed by the model.
    /// </summary>
    public void Dispose()
    {
        // This check is not locked, so concurrent Dispose calls are not guarded against each
        // other.
        if (_isDisposed) return;
        
        try
        {
            _groupsCreation.Dispose();
            _createUserWithLicenseData.Dispose();
            _maxUsers.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
