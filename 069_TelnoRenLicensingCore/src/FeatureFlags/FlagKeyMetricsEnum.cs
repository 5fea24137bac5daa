/*
 * Key metrics switches for data boxes, export and each sport, each tied to a flag key. Six members
 * take values 0 to 5, and later aliases repeat five of them with the same keys.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagKeyMetricsEnum
    {
        [Flag("DATABOX_KEY_METRICS", "Enable key metrics data box for showing all key metrics.")]
        DataBoxKeyMetrics,
        [Flag("DATABOX_INTERNAL_KEY_METRICS", "Enable key metrics table view data box for showing all key metrics. For internal use only.")]
        DataBoxInternalKeyMetrics,
        /// <summary>
        /// ExportKeyMetrics (2) has no alias, so its one name is the only name Enum.GetName can
        /// return for value 2.
        /// </summary>
        [Flag("EXPORT_KEY_METRICS", "Enable key metrics data export.")]
        ExportKeyMetrics,
        /// <summary>
        /// The golf, baseball and softball members are 3 to 5. Their aliases drop the Enable prefix
        /// and keep the same keys.
        /// </summary>
        [Flag("KEY_METRICS_GOLF", "Enable key metrics for golf.")]
        EnableKeyMetricsGolf,
        [Flag("KEY_METRICS_BASEBALL", "Enable key metrics for baseball.")]
        EnableKeyMetricsBaseball,
        [Flag("KEY_METRICS_SOFTBALL", "Enable key metrics for softball.")]
        EnableKeyMetricsSoftball,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("DATABOX_KEY_METRICS", "Enable key metrics data box for showing all key metrics.")]
        ShowKeyMetrics = DataBoxKeyMetrics,
        [Flag("DATABOX_INTERNAL_KEY_METRICS", "Enable key metrics table view data box for showing all key metrics. For internal use only.")]
        InternalShowKeyMetrics = DataBoxInternalKeyMetrics,
        [Flag("KEY_METRICS_GOLF", "Enable key metrics for golf.")]
        KeyMetricsGolf = EnableKeyMetricsGolf,
        [Flag("KEY_METRICS_BASEBALL", "Enable key metrics for baseball.")]
        KeyMetricsBaseball = EnableKeyMetricsBaseball,
        [Flag("KEY_METRICS_SOFTBALL", "Enable key metrics for softball.")]
        KeyMetricsSoftball = EnableKeyMetricsSoftball,
    };
}
