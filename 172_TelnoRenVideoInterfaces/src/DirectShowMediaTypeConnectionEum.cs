namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// CustomIndex picks a media type by index, and Custom picks one given in full.
    /// </summary>
    public enum DirectShowMediaTypeConnectionEum
    {
        Default,
        CustomIndex,
        Custom,

        // The same choices under the names the DirectShow source graph (168) uses (aliases).
        Auto = Default,
        CustomType = Custom
    }
}
