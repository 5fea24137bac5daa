namespace ZalreTro
{
    /// <summary>
    /// Kind of data held by a <see cref="ScaledDataFrame"/>. Stored by its integer value.
    /// </summary>
    public enum FrameType
    {
        RAW,
        MEAS,
        BANK1,
        BANK2,
        BFIELD,
        REF,
        Offset,
        Positive,
        Negative,
        Decay,
        ClearMask,
        SaturationMask
    }
}
