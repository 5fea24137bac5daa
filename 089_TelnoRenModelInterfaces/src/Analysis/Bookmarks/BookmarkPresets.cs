/*
 * Maps sports and activities to bookmark presets, each kept as one static instance in a nested
 * class per sport. Both lookups are plain switches over these fields, so every call for the same
 * value returns the same preset object. Any value not listed falls back to the generic three-point
 * preset. Sport lookup gives one three-point preset per sport, while activity lookup also reaches
 * drill, pitching and fitness presets.
 */
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks.Presets;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public static class BookmarkPresets
{
    /// <summary>
    /// Returns the default bookmark preset for a given sport.
    /// </summary>
    public static BookmarksPreset GetPresetForSport(SportEnum sport) => sport switch
    {
        SportEnum.Golf => Golf.GolfSwing3PointsPreset,
        SportEnum.SkiJump => SkiJump.SkiJump3PointsPreset,
        SportEnum.BaseballOverhand => Baseball.BaseballBatting3PointsPreset,
        SportEnum.Softball => Softball.SoftballBatting3PointsPreset,
        _ => Generic.Generic3PointsPreset
    };

    /// <summary>
    /// Returns the bookmark preset for a specific activity (e.g. DrillGolf, BaseballPitching).
    /// </summary>
    public static BookmarksPreset GetPresetForActivity(ActivityEnum activity) => activity switch
    {
        // Golf
        ActivityEnum.Golf => Golf.GolfSwing3PointsPreset,
        ActivityEnum.Putting => Golf.GolfSwing3PointsPreset,
        ActivityEnum.DrillGolf => Golf.GolfDrillPreset,

        // SkiJump
        ActivityEnum.SkiJump => SkiJump.SkiJump3PointsPreset,

        // Baseball
        ActivityEnum.Baseball => Baseball.BaseballBatting3PointsPreset,
        ActivityEnum.BaseballPitching => Baseball.BaseballPitching4PointsPreset,

        // Softball
        ActivityEnum.Softball => Softball.SoftballBatting3PointsPreset,
        ActivityEnum.SoftballPitching => Softball.SoftballPitching3PointsPreset,

        // Fitness
        ActivityEnum.CounterMovementJump => Fitness.CounterMovementJump,
        ActivityEnum.SquatJump => Fitness.SquatJump,
        ActivityEnum.IMTP => Fitness.IMTP,
        ActivityEnum.StaticBalance => Fitness.StaticBalance,
        ActivityEnum.DynamicBalance => Fitness.DynamicBalance,
        ActivityEnum.UpperBody => Fitness.UpperBodyPlank,

        // Fallback
        _ => Generic.Generic3PointsPreset
    };

    /// <summary>
    /// Generic presets (e.g. Generic 3-point) that don't belong to any specific activity.
    /// </summary>
    public static class Generic
    {
        /// <summary>
        /// Fallback for both lookups, created once and shared by every caller that passes an
        /// unlisted sport or activity.
        /// </summary>
        public static readonly Generic3PointsPreset Generic3PointsPreset = new();
    }

    public static class Golf
    {
        /// <summary>
        /// Returned for the Golf and Putting activities and for the Golf sport, so all three share
        /// this one instance.
        /// </summary>
        public static readonly GolfSwing3PointsPreset GolfSwing3PointsPreset = new();
        /// <summary>
        /// Reached only through the DrillGolf activity; the sport lookup never returns it.
        /// </summary>
        public static readonly GolfDrillPreset GolfDrillPreset = new();
    }

    public static class SkiJump
    {
        public static readonly SkiJump3PointsPreset SkiJump3PointsPreset = new();
    }

    public static class Baseball
    {
        public static readonly BaseballBatting3PointsPreset BaseballBatting3PointsPreset = new();
        /// <summary>
        /// Four-point preset, reached only from the BaseballPitching activity.
        /// </summary>
        public static readonly BaseballPitching4PointsPreset BaseballPitching4PointsPreset = new();
    }

    public static class Softball
    {
        /// <summary>
        /// Declared with the baseball batting preset type but a separate instance from the Baseball
        /// one, returned for the Softball sport and activity.
        /// </summary>
        public static readonly BaseballBatting3PointsPreset SoftballBatting3PointsPreset = new();
        public static readonly SoftballPitching3PointsPreset SoftballPitching3PointsPreset = new();
    }

    public static class Fitness
    {
        /// <summary>
        /// Fitness presets are reached only through activity lookup; no sport maps to any of them.
        /// </summary>
        public static readonly CounterMovementJumpPreset CounterMovementJump = new();
        public static readonly SquatJumpPreset SquatJump = new();
        public static readonly IMTPPreset IMTP = new();
        public static readonly StaticBalancePreset StaticBalance = new();
        public static readonly DynamicBalancePreset DynamicBalance = new();
        /// <summary>
        /// Returned for the UpperBody activity.
        /// </summary>
        public static readonly UpperBodyPlankPreset UpperBodyPlank = new();
    }
}
