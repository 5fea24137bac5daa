using System;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    /// <summary>
    /// Flags over a long, because the members need more than 32 bits.
    /// </summary>
    [Flags]
    public enum Protocols : long
    {
        /// <summary>
        /// None is 1, not 0, so it is a bit of its own. default(Protocols) is 0 and has no name,
        /// and testing HasFlag(None) checks bit 1.
        /// </summary>
        None = 1,
        Golf = 2,
        Baseball = 4,
        SkiJump = 8,
        Fitness = 16,
        Archery = 32,
        Badminton = 64,
        Basketball = 128,
        Bowling = 256,
        Cheerleading = 512,
        Cricket = 1024,
        Crossfit = 2048,
        Cycling = 4096,
        Dance = 8192,
        Diving = 16384,
        FigureSkating = 32768,
        Football = 65536,
        Gymnastics = 131072,
        Hockey = 262144,
        Lacrosse = 524288,
        Rowing = 1048576,
        Rugby = 2097152,
        Running = 4194304,
        Skiing = 8388608,
        AmericanFootball = 16777216,
        Softball = 33554432,
        Swimming = 67108864,
        Tennis = 134217728,
        HighJump = 268435456,
        LongJump = 536870912,
        /// <summary>
        /// From bit 31 up, 1L is required. 1 &lt;&lt; 31 as an int is negative and would
        /// sign-extend, setting every high bit of the long.
        /// </summary>
        TripleJump = 1 << 30,
        VerticalJump = 1L << 31,
        Javelin = 1L << 32,
        DiscusThrow = 1L << 33,
        Dart = 1L << 34,
        HammerThrow = 1L << 35,
        Hurdles = 1L << 36,
        Volleyball = 1L << 37,
        Weightlifting = 1L << 38,
        Snowboard = 1L << 39,
        Skateboard = 1L << 40,
        Other = 1L << 41,        
        /// <summary>
        /// All leaves out None and Other, so HasFlag(Other) is false on All.
        /// </summary>
        All = Golf | Baseball | SkiJump | Fitness | Archery | Badminton | Basketball | Bowling | Cheerleading | Cricket | Crossfit | Cycling | Dance | Diving | FigureSkating | Football | Gymnastics | Hockey | Lacrosse | Rowing | Rugby | Running | Skiing | AmericanFootball | Softball | Swimming | Tennis | HighJump | LongJump | TripleJump | VerticalJump | Javelin | DiscusThrow | Dart | HammerThrow | Hurdles | Volleyball | Weightlifting | Snowboard | Skateboard
    }
}
