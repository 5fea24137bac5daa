/*
 * Names the three steps of throttling, from not throttling through starting to full throttling.
 */
namespace TelnoRen.Services.Logging
{
    public enum ThrottlingStateEnum
    {
        NotThrottling,
        StartingToThrottle,
        Throttling
    }
}
