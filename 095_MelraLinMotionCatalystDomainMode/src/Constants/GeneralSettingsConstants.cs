using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel.Constants
{
    /// <summary>
    /// System-level constants shared across MotionCatalyst.
    /// </summary>
    public static class GeneralSettingsConstants
    {
        /// <summary>
        /// Reserved <see cref="SportEnum"/> whose integer value (0) is what the
        /// system writes when the user has not selected a sport.
        /// </summary>
        public const SportEnum SystemDefaultSport = SportEnum.SYSTEM_DEFAULT;

        /// <summary>
        /// Reserved <see cref="ActivityEnum"/> whose integer value (0) is what the
        /// system writes when the user has not selected an activity.
        /// </summary>
        public const ActivityEnum SystemDefaultActivity = ActivityEnum.SYSTEM_DEFAULT;

        /// <summary>
        /// Returns <c>true</c> when the supplied sport/activity pair is the
        /// "not yet selected" sentinel, meaning the user has not configured a
        /// sport and activity.
        /// </summary>
        public static bool IsUsingSystemDefaultSportAndActivity(SportEnum sport, ActivityEnum activity)
        {
            // Both must be the sentinel; a chosen sport with a default activity counts as
            // configured and returns false.
            return sport == SystemDefaultSport && activity == SystemDefaultActivity;
        }
    }
}
