/*
 * Turns a licence's key-metrics features into six observable switches and uses the current product
 * from the injected product model to choose two of the defaults. SubscribeFlags reads
 * productModel.Product.Value at call time, so the product model must already hold the intended
 * product when SubscribeFlags runs. Dispose releases the switches once and makes later
 * SubscribeFlags calls no-ops.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

using MelraLin.Utils.Rx;

using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class KeyMetricsFlagsModel(IProductModel productModel) : IKeyMetricsFlagsModel
{
    public IObservableProperty<bool> DataBoxInternalKeyMetrics => _dataBoxInternalKeyMetrics;
    public IObservableProperty<bool> DataBoxKeyMetrics => _dataBoxKeyMetrics;
    public IObservableProperty<bool> ExportKeyMetrics => _exportKeyMetrics;
    public IObservableProperty<bool> KeyMetricsGolf => _enableKeyMetricsGolf;
    public IObservableProperty<bool> KeyMetricsBaseball => _enableKeyMetricsBaseball;
    public IObservableProperty<bool> KeyMetricsSoftball => _enableKeyMetricsSoftball;

    private readonly ObservableProperty<bool> _dataBoxInternalKeyMetrics = new(false);
    private readonly ObservableProperty<bool> _dataBoxKeyMetrics = new(false);
    private readonly ObservableProperty<bool> _exportKeyMetrics = new(false);
    /// <summary>
    /// The three sport switches start as true, but their licence default is false. They therefore
    /// become false on the first SubscribeFlags call unless the licence has an explicit true entry
    /// for that sport.
    /// </summary>
    private readonly ObservableProperty<bool> _enableKeyMetricsGolf = new(true);
    private readonly ObservableProperty<bool> _enableKeyMetricsBaseball = new(true);
    private readonly ObservableProperty<bool> _enableKeyMetricsSoftball = new(true);

    private bool _isDisposed;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        // The product comes from the product model, not from the licence's Products, while
        // branding comes from the licence, so both sources feed the defaults below.
        var product = productModel.Product.Value;
        _dataBoxInternalKeyMetrics.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.InternalShowKeyMetrics, false);
        // Shown by default only for MotionAnalysis products whose branding is not BriteTix. For
        // example, a BriteTix-branded MotionAnalysis licence with no ShowKeyMetrics entry gets
        // false.
        _dataBoxKeyMetrics.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.ShowKeyMetrics, product.HasFlag(MotionCatalystLicense.LicenseProducts.MotionAnalysis) && license.Branding != MotionCatalystLicense.LicenseSoftwareBranding.BriteTix);
        // Uses the same default as the DataBoxKeyMetrics line above, but the two features are read
        // separately, so a licence can turn on showing without turning on export.
        _exportKeyMetrics.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.ExportKeyMetrics, product.HasFlag(MotionCatalystLicense.LicenseProducts.MotionAnalysis) && license.Branding != MotionCatalystLicense.LicenseSoftwareBranding.BriteTix);
        _enableKeyMetricsGolf.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.KeyMetricsGolf, false);
        _enableKeyMetricsBaseball.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.KeyMetricsBaseball, false);
        _enableKeyMetricsSoftball.Value = license.Features.GetBooleanFeature(FlagKeyMetricsEnum.KeyMetricsSoftball, false);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the object disposed even if one Dispose throws. The switches
        // after the failing one then stay undisposed, and repeat calls return early.
        try
        {
            _dataBoxInternalKeyMetrics.Dispose();
            _dataBoxKeyMetrics.Dispose();
            _exportKeyMetrics.Dispose();
            _enableKeyMetricsGolf.Dispose();
            _enableKeyMetricsBaseball.Dispose();
            _enableKeyMetricsSoftball.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
