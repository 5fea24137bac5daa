namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Names which clock sample timestamps come from; Zero means timestamps are counted from zero.
    /// </summary>
    public enum TimeBaseEnum
    {
        DirectShow,
        SystemClock,
        Zero,

        /// <summary>The stream time of the DirectShow graph (alias of DirectShow).</summary>
        StreamTime = DirectShow
    }
}
