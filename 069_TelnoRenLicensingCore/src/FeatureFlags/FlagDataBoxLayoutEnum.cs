namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for the data box layouts a license can enable.
    /// </summary>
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
        DataBoxLayoutCompare
    };
}
