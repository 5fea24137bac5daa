/*
 * Defines 64-bit flag values for sport protocols, one bit each, so several can be combined into
 * one value.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Protocol
{
    [Flags]
    public enum Protocols : long
    {
        Golf = 1L << 1,

        Baseball = 1L << 2,

        SkiJump = 1L << 3,

        Archery = 1L << 4,

        Badminton = 1L << 5,

        Basketball = 1L << 6,

        Bowling = 1L << 7,

        Cheerleading = 1L << 8,

        Cricket = 1L << 9,

        Crossfit = 1L << 10,

        Cycling = 1L << 11,

        Dance = 1L << 12,

        Diving = 1L << 13,

        FigureSkating = 1L << 14,

        Football = 1L << 15,

        Gymnastics = 1L << 16,

        Hockey = 1L << 17,

        Lacrosse = 1L << 18,

        Rowing = 1L << 19,

        Rugby = 1L << 20,

        Running = 1L << 21,

        Skiing = 1L << 22,

        AmericanFootball = 1L << 23,

        Softball = 1L << 24,

        Swimming = 1L << 25,

        Tennis = 1L << 26,

        HighJump = 1L << 27,

        LongJump = 1L << 28,

        TripleJump = 1L << 29,

        VerticalJump = 1L << 30,

        /// <summary>
        /// From here the operand is written as (long)1, which like 1L keeps the shift 64-bit,
        /// because an int operand would take shift counts modulo 32.
        /// </summary>
        Javelin = (long)1 << 31,

        DiscusThrow = (long)1 << 32,

        Dart = (long)1 << 33,

        HammerThrow = (long)1 << 34,

        Hurdles = (long)1 << 35,

        Volleyball = (long)1 << 36,

        Weightlifting = (long)1 << 37,

        Snowboard = (long)1 << 38,

        Skateboard = (long)1 << 39,

        Other = (long)1 << 40,

        /// <summary>
        /// None is bit 0 with value 1, not zero, so it is a real flag that can be combined with
        /// others rather than meaning the empty set.
        /// </summary>
        None = 1L << 0,

        /// <summary>
        /// (1 &lt;&lt; 40) - 2 sets bits 1 through 39, which are Golf through Skateboard, and
        /// leaves out both bit 0 (None) and bit 40 (Other).
        /// </summary>
        All = ((long)1 << 40) - 2,
    }
}
