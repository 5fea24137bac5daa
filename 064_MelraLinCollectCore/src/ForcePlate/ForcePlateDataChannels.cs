using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Channel layouts per data version. Enum members are ordered so that each underlying value is
    /// the channel's index in a sample.
    /// </summary>
    public static class ForcePlateDataChannels
    {
        /// <summary>
        /// This version is the most "mCop" v1 inspired version where we don't have normalized names
        /// so that users can still compare what is what with an mCop file
        /// </summary>
        public enum V0
        {
            /// <summary>
            /// Indices 0, 1 and 9 are reserved slots, so the ten-entry layout stays aligned with
            /// the force channels at 2 to 8.
            /// </summary>
            Reserved,
            Reserved2,
            BackLeftZ,
            BackRightZ,
            FrontLeftZ,
            FrontRightZ,
            FrontX,
            BackX,
            MiddleY,
            Reserved3,
        }

        /// <summary>
        /// This version is the most mCop v2 inspired version where we now have normalized channel names
        /// so that it is interchangeable with mCop v2 and v3 channel names. 
        /// </summary>
        public enum V1
        {
            Reserved,
            Reserved2,
            
            BackLeftZ,
            
            BackRightZ,
            
            FrontLeftZ,
            
            FrontRightZ,
            
            FrontX,
            
            BackX,
            
            MiddleY,
            
            Reserved3,
        }
    
        


        /// <summary>
        /// This version is the mCop v3 inspired version with the Fx, Fy, Fz, Mx, My, Mz
        /// </summary>
        public enum V2
        {
            /// <summary>
            /// Six channels at indices 0 to 5, with no reserved slots, unlike V0 and V1.
            /// </summary>
            Fx,
            Fy,
            Fz,
            
            Mx,
            My,
            Mz,
        }

        /// <summary>
        /// Integer mirror of V1. Each constant must equal the matching V1 member's value, or
        /// lookups by index and by enum disagree.
        /// </summary>
        public static class V1Indices
        {
            // Channel index constants for version 1 format
            public const int Reserved = 0;
            public const int Reserved2 = 1;
            public const int BackLeftZ = 2;
            public const int BackRightZ = 3;
            public const int FrontLeftZ = 4;
            public const int FrontRightZ = 5;
            public const int FrontX = 6;
            public const int BackX = 7;
            public const int MiddleY = 8;
            public const int Reserved3 = 9;

            private static readonly IReadOnlyList<int> _verticalChannels;

            static V1Indices()
            {
                // Reserved indices are left out, so NumChannels is 7 although the layout spans
                // indices 0 to 9.
                AllChannels = new List<int>
                {
                    FrontLeftZ, FrontRightZ, BackLeftZ, BackRightZ,
                    FrontX, BackX, MiddleY
                }.AsReadOnly();

                // The static constructor assigns AllChannels before the other lists, but none of
                // them read each other, so their order here does not matter.
                _verticalChannels = new List<int> { FrontLeftZ, FrontRightZ, BackLeftZ, BackRightZ }.AsReadOnly();

                HorizontalChannels = new List<int> { FrontX, BackX, MiddleY }.AsReadOnly();

                ReservedChannels = new List<int> { Reserved, Reserved2, Reserved3 }.AsReadOnly();
            }

            /// <summary>
            /// Counts the seven used channels, not the highest index plus one; sizing a sample
            /// buffer from it would drop index 9.
            /// </summary>
            public static int NumChannels => AllChannels.Count;

            public static IReadOnlyList<int> VerticalChannelIndices => _verticalChannels;

            /// <summary>
            /// A new copy is built on every call, so callers may hold it without seeing later
            /// changes and each call allocates.
            /// </summary>
            public static IReadOnlyList<int> HorizontalChannelIndices =>
                HorizontalChannels.ToList(); // no caching here, list is small

            public static IReadOnlyList<int> HorizontalChannels { get; }
            public static IReadOnlyList<int> AllChannels { get; }
            public static IReadOnlyList<int> ReservedChannels { get; }

            /// <summary>
            /// Throws for any index outside 0 to 9, including negative values.
            /// </summary>
            public static string GetChannelName(int channelIndex) => channelIndex switch
            {
                Reserved => "Reserved",
                Reserved2 => "Reserved2",
                BackLeftZ => "BackLeftZ",
                BackRightZ => "BackRightZ",
                FrontLeftZ => "FrontLeftZ",
                FrontRightZ => "FrontRightZ",
                FrontX => "FrontX",
                BackX => "BackX",
                MiddleY => "MiddleY",
                Reserved3 => "Reserved3",
                _ => throw new ArgumentOutOfRangeException(nameof(channelIndex), "No channel with index")
            };

            /// <summary>
            /// Must stay in step with the vertical list built in the static constructor.
            /// </summary>
            public static bool IsVertical(int channel) =>
                channel == FrontLeftZ || channel == FrontRightZ || channel == BackLeftZ || channel == BackRightZ;

            public static bool IsHorizontal(int channel) =>
                channel == FrontX || channel == BackX || channel == MiddleY;

            public static bool IsReserved(int channel) =>
                channel == Reserved || channel == Reserved2 || channel == Reserved3;
        }

        public static class V2Indices
        {
            public const int Fx = 0;
            public const int Fy = 1;
            public const int Fz = 2;
            public const int Mx = 3;
            public const int My = 4;
            public const int Mz = 5;

            /// <summary>
            /// Throws for any index outside 0 to 5.
            /// </summary>
            public static string GetChannelName(int channelIndex) => channelIndex switch
            {
                Fx => "Fx",
                Fy => "Fy",
                Fz => "Fz",
                Mx => "Mx",
                My => "My",
                Mz => "Mz",
                _ => throw new ArgumentOutOfRangeException(nameof(channelIndex), "No channel with index: " + channelIndex)
            };

            public static IReadOnlyList<int> AllChannels { get; } =
                new List<int> { Fx, Fy, Fz, Mx, My, Mz }.AsReadOnly();

            /// <summary>
            /// Maps a channel number to its position in AllChannels; V2 channel numbers equal their
            /// positions, so this is AllChannels itself.
            /// </summary>
            public static IReadOnlyList<int> AllChannelsLookup => AllChannels;
        }
    }
}
