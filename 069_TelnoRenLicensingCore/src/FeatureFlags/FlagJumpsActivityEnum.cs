/*
 * Jump activities a license can enable, each member tied to a flag key through FlagAttribute. The
 * eight members have no aliases and take values 0 to 7 in order. The three lateral bound variants
 * are separate flags, one for each on/off sequence.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagJumpsActivityEnum
    {
        [Flag("ACTIVITY_COUNTER_MOVEMENT_JUMP", "Allows user to use counter movement jump activity.")]
        CounterMovementJump,
        [Flag("ACTIVITY_REPEATED_HOPS", "Allows user to use repeated hops activity.")]
        RepeatedHops,
        [Flag("ACTIVITY_SQUAT_JUMP", "Allows user to use squat jump activity.")]
        SquatJump,
        [Flag("ACTIVITY_LOADED_JUMPS", "Allows user to use loaded jumps activity.")]
        LoadedJumps,
        [Flag("ACTIVITY_DROP_JUMP", "Allows user to use drop jump activity.")]
        DropJump,
        [Flag("ACTIVITY_LATERAL_BOUND_ON_OFF", "Allows user to use lateral bound (on, off) activity.")]
        LateralBoundOnOff,
        [Flag("ACTIVITY_LATERAL_BOUND_ON_OFF_ON", "Allows user to use lateral bound (on, off, on) activity.")]
        LateralBoundOnOffOn,
        [Flag("ACTIVITY_LATERAL_BOUND_OFF_ON_OFF", "Allows user to use lateral bound (off, on, off) activity.")]
        LateralBoundOffOnOff
    };
}
