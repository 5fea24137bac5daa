using JetBrains.Annotations;

namespace MelraLin.Common.Enums
{
    /// <summary>
    /// Represents a measurable movement. 
    /// </summary>
    public enum ActivityEnum
    {
        /// <summary>
        /// Zero is the default of the type, so an unset or uninitialised activity reads as Unknown.
        /// </summary>
        [UsedImplicitly]
        Unknown = 0,

        /// <summary>
        /// The action of swinging a golf club and striking a golfball.
        /// </summary>
        GolfSwing = 1,

        /// <summary>
        /// The act of holding a baseball bat and swinging at a pitched baseball.
        /// </summary>
        BaseballBatting = 2,

        /// <summary>
        /// The refining of a vertical jump covering the downward movement before the jump and upward flight phase after the jump.
        /// </summary>
        CounterMovementJump = 3,

        /// <summary>
        /// The members below have no explicit number and count up from here. IsometricMidThighPull
        /// is 5 and PlyoPushUp is 11. Inserting or reordering a member renumbers every later one
        /// and changes the meaning of stored values, so new activities belong at the end.
        /// </summary>
        SquatJump = 4,

        /// <summary>
        /// A full body movement that is primarly targeted at the hip joint fascia.
        /// The subject is standing up. 
        /// </summary>
        [UsedImplicitly]
        IsometricMidThighPull,

        /// <summary>
        /// A Reactive Strength Index is a measure of performing jumps and minimizing time spent on the ground.
        /// </summary>
        [UsedImplicitly]
        ReactiveStrengthIndex,

        /// <summary>
        /// A balance task test where an individual balances on a single leg to determine stability.
        /// </summary>
        [UsedImplicitly]
        StaticBalanceTask,

        /// <summary>
        /// A balance task where the subject shifts their center of mass to a target while standing on a single.
        /// </summary>
        [UsedImplicitly]
        DynamicBalanceTask,

        /// <summary>
        /// An upper body strength test while balancing on the hands.
        /// </summary>
        [UsedImplicitly]
        UpperBodyPlankTest,

        /// <summary>
        /// An exercise to determine upper body strength while pressing  down on the ground.
        /// </summary>
        [UsedImplicitly]
        PushUpTest,

        /// <summary>
        /// A plyometric exercise which uses variations of a push-up.
        /// </summary>
        [UsedImplicitly]
        PlyoPushUp
    }
}
