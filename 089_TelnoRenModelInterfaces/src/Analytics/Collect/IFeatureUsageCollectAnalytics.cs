/*
 * Records one feature-usage event as a category, feature and action. The labels are a params
 * array, so a caller may omit them and pass an empty array.
 */
namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IFeatureUsageCollectAnalytics
{
    Task CollectFeatureUsageAsync(FeatureUsageCategoryEnum category, FeatureUsageEnum feature, FeatureUsageActionEnum action, params string[] labels);
}
