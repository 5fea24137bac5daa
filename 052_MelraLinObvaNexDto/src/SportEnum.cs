/*
 * Sports, with Other at 0, Golf at 1 and the rest numbered consecutively up to SkiJump at 39.
 */
namespace MelraLin.ObvaNex.Dto
{
    public enum SportEnum
    {
        /// <summary>
        /// Being 0, Other is also the value an unset field holds.
        /// </summary>
        Other = 0,

        Golf = 1,
        Archery = 2,
        Badminton = 3,
        Baseball = 4,
        Basketball = 5,
        Bowling = 6,
        Cheerleading = 7,
        Cricket = 8,
        Crossfit = 9,
        Cycling = 10,
        Dance = 11,
        Diving = 12,
        FigureSkating = 13,
        Football = 14,
        Gymnastics = 15,
        Hockey = 16,
        Lacrosse = 17,
        Rowing = 18,
        Rugby = 19,
        Running = 20,
        Skiing = 21,
        AmericanFootball = 22,
        Softball = 23,
        Swimming = 24,
        Tennis = 25,

        /// <summary>
        /// Track-and-field events and darts fill the middle block, 26 to 34, before other sports
        /// resume at 35.
        /// </summary>
        HighJump = 26,
        LongJump = 27,
        TripleJump = 28,
        VerticalJump = 29,
        Javelin = 30,
        DiscusThrow = 31,
        Dart = 32,
        HammerThrow = 33,
        Hurdles = 34,

        Volleyball = 35,
        Weightlifting = 36,
        Snowboard = 37,
        Skateboard = 38,
        SkiJump = 39,
    }
}
