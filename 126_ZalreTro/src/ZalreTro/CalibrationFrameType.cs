namespace ZalreTro
{
    /// <summary>
    /// Kind of data held by a <see cref="CalibrationFrame"/>. Stored by its integer value.
    /// </summary>
    public enum CalibrationFrameType
    {
        None,
        Up,
        Down,
        Creep,
        Heal,
        Mask
    }
}
