namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Names which clock sample timestamps come from; Zero means timestamps are counted from zero.
    /// </summary>
    public enum TimeBaseEnum
    {
        DirectShow,
        SystemClock,
        Zero
    }
}
