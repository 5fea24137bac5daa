namespace MelraLin.Collect.NI;

/// <summary>
/// The NI vertical and horizontal setup symbols
/// </summary>
public enum NiForcePlateDaq
{
    /// <summary>
    /// The vertical.
    /// </summary>
    Vertical = 0,

    /// <summary>
    /// The horizontal.
    /// </summary>
    Horizontal
}
