using JetBrains.Annotations;

namespace MelraLin.Common.Enums
{
    /// <summary>
    /// Represents an active competition played between two or more sides.
    /// </summary>
    public enum SportEnum
    {
        /// <summary>
        /// Zero is the default of the type, so an unset sport reads as Other.
        /// </summary>
        Other = 0,

        Golf = 1,

        /// <summary>
        /// Members without a number count up from the last explicit value, so Badminton is 3 and
        /// Baseball is 4. The explicit values below act as checkpoints. A member inserted before
        /// one of them gives two names the same number with no compiler error. For example, one
        /// extra member here would leave Baseball equal to Basketball at 5.
        /// </summary>
        Archery = 2,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Badminton Badminton on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Badminton,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Baseball Baseball on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Baseball,

        /// <summary>
        /// This matches the count from Archery. Bowling through FigureSkating then run from 6 to
        /// 13.
        /// </summary>
        Basketball = 5,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Bowling Bowling on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Bowling,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Cheerleading Cheerleading on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Cheerleading,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Cricket Cricket on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Cricket,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Crossfit Crossfit on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Crossfit,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Cycling Cycling on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Cycling,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Dance Dance on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Dance,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Diving_(sport) Diving on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Diving,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Figure_skating Figure skating on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        FigureSkating,

        /// <summary>
        /// Gymnastics through Tennis run from 15 to 25, which meets HighJump at 26.
        /// </summary>
        Football = 14,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Gymnastics Gymnastics on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Gymnastics,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Hockey Hockey on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Hockey,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Lacrosse Lacrosse on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Lacrosse,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Rowing_%28sport%29 Rowing on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Rowing,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Rugby Rugby on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Rugby,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Running Running on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Running,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Skiing Skiing on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Skiing,

        /// <summary>
        /// This takes 22 from its place in the list. Moving it changes its own stored number and
        /// those of the members after it up to Tennis.
        /// </summary>
        [UsedImplicitly]
        AmericanFootball,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Softball Softball on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Softball,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Swimming Swimming on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Swimming,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Tennis Tennis on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Tennis,

        /// <summary>
        /// A high jump is an athletic event that stresses the legs more than any comparable move.
        /// </summary>
        HighJump = 26,
        
        /// <summary>
        /// A long jump is an athletic event that stresses the legs more than any comparable move.
        /// </summary>
        LongJump = 27,
        
        /// <summary>
        /// A triple jump is an athletic event that stresses the legs more than any comparable move.
        /// </summary>
        TripleJump = 28,

        /// <summary>
        /// A vertical jump is an athletic event that stresses the legs more than any comparable move.
        /// </summary>
        VerticalJump = 29,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Javelin Javelin on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Javelin,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Discus Discus on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        DiscusThrow,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Darts Dart on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Dart,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Hammer_throw Hammer_throw on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        HammerThrow,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Hurdling Hurdling and Track on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Hurdles,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Volleyball Volleyball and Beach Volleyball on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Volleyball,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Weight_training Weight_training on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Weightlifting,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Snowboard Snowboarding on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Snowboard,

        /// <summary>
        /// http://en.wikipedia.org/wiki/Skateboarding Skateboarding on Wikipedia.
        /// </summary>
        [UsedImplicitly]
        Skateboard,

        /// <summary>
        /// Javelin through Fitness follow VerticalJump with no checkpoint, so Javelin is 30,
        /// SkiJump is 39 and Fitness is 40. New sports belong after Fitness so that no stored value
        /// shifts.
        /// </summary>
        [UsedImplicitly]
        SkiJump,

        /// <summary>
        /// A vague term to categorize single or group of exercises.
        /// </summary>
        [UsedImplicitly]
        Fitness
    }
}
