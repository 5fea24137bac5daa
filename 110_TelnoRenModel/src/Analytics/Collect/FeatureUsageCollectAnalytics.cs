/*
 * Sends one "feature" analytics event per call, tagging the category, feature and action as
 * title-cased humanized text, plus an optional comma-joined label list. Sending goes through
 * CollectSafeAsync, so a failed collect is logged instead of thrown.
 */
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using Humanizer;
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class FeatureUsageCollectAnalytics : IFeatureUsageCollectAnalytics
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;

    public FeatureUsageCollectAnalytics(IFirebaseAnalytics firebaseAnalytics)
    {
        _firebaseAnalytics = firebaseAnalytics;
    }

    public Task CollectFeatureUsageAsync(
        FeatureUsageCategoryEnum category,
        FeatureUsageEnum feature,
        FeatureUsageActionEnum action,
        params string[] labels)
    {
        return _firebaseAnalytics.CollectSafeAsync("feature usage", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("feature", details =>
                {
                    details.WithParam("feature_usage_category",
                            category.Humanize().Transform(To.TitleCase))
                        .WithParam("feature_usage_name",
                            feature.Humanize().Transform(To.TitleCase))
                        .WithParam("feature_usage_action",
                            action.Humanize().Transform(To.TitleCase));
                    // With no labels, the labels parameter is left out entirely rather than sent
                    // as an empty string.
                    if (labels.Length == 0)
                    {
                        return;
                    }
                    // Labels are ordered by their humanized title-case form, but the raw label
                    // strings are the ones joined, e.g. labels "b" and "a" give "a, b".
                    var labelString = string.Join(", ", labels.OrderBy(label => label.Humanize().Transform(To.TitleCase)));
                    details.WithParam("feature_usage_labels", labelString);
                })
                .CollectAsync();
        }
    }
}
