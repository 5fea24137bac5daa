/*
 * Data box layouts a license can make available, each member tagged with its flag key. The five
 * layouts take values 0 to 4 in order. Each IsXAvailable alias repeats its layout's value and key,
 * so reflection on either name gives the same result.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagDataBoxLayoutEnum
    {
        [Flag("DATABOX_LAYOUT_SINGLE", "Enable single recording layout for data boxes.")]
        DataBoxLayoutSingle,
        [Flag("DATABOX_LAYOUT_DATA_CENTRIC", "Enable data centric layout for data boxes.")]
        DataBoxLayoutDataCentric,
        [Flag("DATABOX_LAYOUT_DETAILED", "Enable detailed layout for data boxes.")]
        DataBoxLayoutDetailed,
        [Flag("DATABOX_LAYOUT_OVERLAY", "Enable overlay layout for data boxes.")]
        DataBoxLayoutOverlay,
        [Flag("DATABOX_LAYOUT_COMPARE", "Enable compare layout for data boxes.")]
        DataBoxLayoutCompare,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("DATABOX_LAYOUT_SINGLE", "Enable single recording layout for data boxes.")]
        IsSingleAvailable = DataBoxLayoutSingle,
        [Flag("DATABOX_LAYOUT_DATA_CENTRIC", "Enable data centric layout for data boxes.")]
        IsDataCentricAvailable = DataBoxLayoutDataCentric,
        [Flag("DATABOX_LAYOUT_DETAILED", "Enable detailed layout for data boxes.")]
        IsDetailedAvailable = DataBoxLayoutDetailed,
        [Flag("DATABOX_LAYOUT_OVERLAY", "Enable overlay layout for data boxes.")]
        IsOverlayAvailable = DataBoxLayoutOverlay,
        /// <summary>
        /// Every alias here repeats a value, so the enum has ten names but only five distinct
        /// values, and Enum.GetValues lists each value once per name.
        /// </summary>
        [Flag("DATABOX_LAYOUT_COMPARE", "Enable compare layout for data boxes.")]
        IsCompareAvailable = DataBoxLayoutCompare,
    };
}
