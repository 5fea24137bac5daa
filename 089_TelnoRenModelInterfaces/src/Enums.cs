namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Explicit values pin the numeric meaning if these are stored or compared as integers.
    /// </summary>
    public enum SystemStateEnum
    {
        Initialized = 0,
        Playback = 1,
        Capture = 2
    }

    public enum ViewPort
    {
        A = 0,
        B = 1
    }
}
