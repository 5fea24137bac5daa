namespace MelraLin.MotionCatalyst.DomainModel.Video;

public static class ColorRangeExtensions
{
    /// <summary>
    /// Returns n only when v is UNSPECIFIED; any value that was set explicitly is kept.
    /// </summary>
    public static ColorRange IfUnspecified(this ColorRange v, ColorRange n) => v == ColorRange.UNSPECIFIED ? n : v;
}
