/*
 * Resize mode: None, Absolute or Percentage. None is 0, so it is the default value.
 */
namespace TelnoRen.Video.Interfaces
{
    public enum VideoResizeSizeTypeEnum
    {
        None,
        Absolute,
        Percentage
    }
}
