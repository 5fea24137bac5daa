/*
 * String constants for launch monitor tracker states; each value spells its own member name.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.LaunchMonitor
{
    public static class TrackerStateConstants
    {
        public const string TrackComplete = "TrackComplete";
        public const string Tracking = "Tracking";
        public const string TrackIsInvalid = "TrackIsInvalid";
    }
}
