namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// CustomIndex picks a media type by index, and Custom picks one given in full.
    /// </summary>
    public enum DirectShowMediaTypeConnectionEum
    {
        Default,
        CustomIndex,
        Custom
    }
}
