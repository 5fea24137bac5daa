/*
 * Bit flags over a long that name sports and analysis protocols, so several can be held in one
 * value and tested with bitwise AND or HasFlag. Sports hold bits 1 to 40, and Other holds bit 41.
 * Protocol names matching a sport reuse that sport's bit, so they are the same value. Protocols
 * with no sport take bits 42 to 61.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Protocol
{
    [Flags]
    public enum Protocols : long
    {
        /// <summary>
        /// None is bit value 1 rather than 0, so it can be set and tested like any other bit.
        /// default(Protocols), 0, equals no named member.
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
        TripleJump = 1 << 30,
        /// <summary>
        /// Needs the long literal 1L: the int constant 1 &lt;&lt; 31 is int.MinValue, and as a long
        /// it would set every bit from 31 to 63.
        /// </summary>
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

        // Protocol names of the per-sport analysis protocols (110 Protocol/ProtocolFactory and
        // SportDescriptionExtensionMethods: one protocol per sport). Where the protocol is the
        // sport's own, the name is an alias of the sport member, so entries marked for the sport
        // are offered for it; ToString may print either name.
        AllProtocols = All,
        GolfDriver = Golf,
        Driver = Golf,
        BaseballPitch = Baseball,
        SkiingJump = SkiJump,
        SnowboardingJump = Snowboard,
        TennisForehand = Tennis,
        FootballPass = Football,
        BasketballShot = Basketball,
        VolleyballSpike = Volleyball,
        CricketBowling = Cricket,
        JavelinThrow = Javelin,
        LongJumpTakeoff = LongJump,
        HighJumpTakeoff = HighJump,
        WeightliftingSnatch = Weightlifting,
        GymnasticsLanding = Gymnastics,
        RunningGait = Running,
        BadmintonSmash = Badminton,
        HurdlesRunning = Hurdles,
        CyclingBacksideVIA = Cycling,
        RowingErgomenter = Rowing,
        SwimmingStarts = Swimming,
        BowlingFreeComboGeneral = Bowling,

        // Protocols that match no sport member: bits of their own after Other (not in All).
        NotSet = 1L << 42,
        GolfProfile = 1L << 43,
        BowlingFreeVE2 = 1L << 44,
        GolfingBriteTix = 1L << 45,
        PoleVaultFreeCombo = 1L << 46,
        TableTennisExample = 1L << 47,
        CrossCountrySkiing = 1L << 48,
        PoleVaultBackup = 1L << 49,
        ShorttrackStarts = 1L << 50,
        GolfPutting = 1L << 51,
        GolfChipping = 1L << 52,
        ThrowAnalysis = 1L << 53,
        SpeedSkatingArms = 1L << 54,
        LongTrackStart = 1L << 55,
        KayakStart = 1L << 56,
        FoilFencing = 1L << 57,
        EpeeFencing = 1L << 58,
        SabreFencing = 1L << 59,
        BoxingPunch = 1L << 60,
        /// <summary>
        /// SprintStart uses bit 61; bits 62 and 63, the sign bit of long, are the only free bits
        /// left.
        /// </summary>
        SprintStart = 1L << 61,

        /// <summary>
        /// ORs the 40 sport bits 1 to 40, giving 2^41 − 2. It excludes None (bit 0), Other (bit 41)
        /// and every protocol-only bit from 42 up, so (value &amp; All) keeps sport and alias bits
        /// only.
        /// </summary>
        All = Golf | Baseball | SkiJump | Fitness | Archery | Badminton | Basketball | Bowling | Cheerleading | Cricket | Crossfit | Cycling | Dance | Diving | FigureSkating | Football | Gymnastics | Hockey | Lacrosse | Rowing | Rugby | Running | Skiing | AmericanFootball | Softball | Swimming | Tennis | HighJump | LongJump | TripleJump | VerticalJump | Javelin | DiscusThrow | Dart | HammerThrow | Hurdles | Volleyball | Weightlifting | Snowboard | Skateboard
    }
}
