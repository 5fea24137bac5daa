using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

namespace TelnoRen.Model.FeatureFlags.Categories;

/// <summary>
/// This class provides our default implementation of the <see cref="ILicenseFlagsModel"/> interface.
/// </summary>
public sealed class LicenseFlagsModel(IProductModel productModel) : ILicenseFlagsModel
{
    /// <summary>
    /// This flag tells us whether we skip user selection on startup. 
    /// </summary>
    private readonly ObservableProperty<bool> _skipUserSelection = new(false);

    /// <summary>
    /// This flag tells us whether we auto start buffering upon receipt of a 'Start' signal.
    /// </summary>
    private readonly ObservableProperty<bool> _autoStartBuffering = new(false);

    /// <summary>
    /// This flag tells us whether or not the user can modify the sport on the 'Select Athlete' screen.
    /// </summary>
    private readonly ObservableProperty<bool> _canSelectSport = new(false);

    /// <summary>
    /// This flag tells us whether the assessment test is enabled.
    /// </summary>
    private readonly ObservableProperty<bool> _assessmentTest = new(false);

    /// <summary>
    /// Flags whether or not the model has been disposed of.
    /// </summary>
    private bool _isDisposed;

    /// <inheritdoc />
    public IObservableProperty<bool> AssessmentTest => _assessmentTest;

    /// <inheritdoc />
    public IObservableProperty<bool> SkipUserSelection => _skipUserSelection;

    /// <inheritdoc />
    public IObservableProperty<bool> AutoStartBuffering => _autoStartBuffering;

    /// <inheritdoc />
    public IObservableProperty<bool> CanSelectSport => _canSelectSport;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed) return;

        // The sport choice depends on the product model's current product, not only on the licence
        // passed in, so it reflects whatever product is set at the moment of this call.
        var product = productModel.Product.Value;
        // Sport selection needs the Software product and any branding except Fitness; a
        // Fitness-branded licence never lets the user change the sport.
        _canSelectSport.Value = product.HasFlag(MotionCatalystLicense.LicenseProducts.Software) && license.Branding != MotionCatalystLicense.LicenseSoftwareBranding.Fitness;

        // Each of these three switches is off unless the licence turns it on explicitly.
        _assessmentTest.Value = license.Features.GetBooleanFeature(FlagLicenseEnum.AssessmentTest, defaultValue: false);
        _autoStartBuffering.Value = license.Features.GetBooleanFeature(FlagLicenseEnum.IsAutoStartBuffer, defaultValue: false);
        _skipUserSelection.Value = license.Features.GetBooleanFeature(FlagLicenseEnum.SkipUserSelection, defaultValue: false);
    }

    /// <summary>
    /// Cleans up all resources claimed by the model.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls return early, so each property is disposed at most once.
        if (_isDisposed) return;

        try
        {
            _assessmentTest.Dispose();
            _autoStartBuffering.Dispose();
            _skipUserSelection.Dispose();
            _canSelectSport.Dispose();
        }
        finally
        {
            // Marked disposed even if one of the properties throws, so a later SubscribeFlags call
            // returns without touching half-disposed properties.
            _isDisposed = true;
        }
    }
}
