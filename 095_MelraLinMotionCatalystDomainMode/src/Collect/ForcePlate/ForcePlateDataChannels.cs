/*
 * Maps force-plate data versions to channel numbers. V0 and V1 share one ten-slot layout of four
 * vertical Z channels, three horizontal channels and three reserved slots, and V1Indices serves
 * both. V2 has six force and torque channels, served by V2Indices. Callers get the ordered channel
 * list from GetIndicesForVersion and turn a channel number into a list position with the matching
 * AllChannelsLookup.
 */
using DynamicData;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

public static class ForcePlateDataChannels
{
    /// <summary>
    /// V0 lists the same members in the same order as V1, so both give the same channel numbers, 0
    /// to 9.
    /// </summary>
    public enum V0 { Reserved, Reserved2, BackLeftZ, BackRightZ, FrontLeftZ, FrontRightZ, FrontX, BackX, MiddleY, Reserved3 }
    public enum V1 { Reserved, Reserved2, BackLeftZ, BackRightZ, FrontLeftZ, FrontRightZ, FrontX, BackX, MiddleY, Reserved3 }
    /// <summary>
    /// V2 members are numbered 0 to 5 in order, so each channel number equals its position in
    /// V2Indices.AllChannels.
    /// </summary>
    public enum V2 { Fx, Fy, Fz, Mx, My, Mz }
    
    public static string[] V1_Names = Enum.GetNames<V1>();
    /// <summary>
    /// RawForceSample.Validate uses the length of V2_Names (6) as the minimum channel count of a
    /// sample.
    /// </summary>
    public static string[] V2_Names = Enum.GetNames<V2>();
    
    /// <summary>
    /// V0 and V1 both return the seven used V1 channels. Any other value, including an undefined
    /// enum value, throws ArgumentOutOfRangeException.
    /// </summary>
    public static IReadOnlyList<int> GetIndicesForVersion(ForcePlateDataVersion dataVersion)
    {
        switch (dataVersion)
        {
            case ForcePlateDataVersion.V0:
            case ForcePlateDataVersion.V1:
                return V1Indices.AllChannels;
            case ForcePlateDataVersion.V2:
                return V2Indices.AllChannels;
            default:
                throw new ArgumentOutOfRangeException(nameof(dataVersion), dataVersion, null);
        }
    }

    public static class V1Indices
    {
        public const int Reserved = (int)V1.Reserved;
        public const int Reserved2 = (int)V1.Reserved2;
        public const int BackLeftZ = (int)V1.BackLeftZ;
        public const int BackRightZ = (int)V1.BackRightZ;
        public const int FrontLeftZ = (int)V1.FrontLeftZ;
        public const int FrontRightZ = (int)V1.FrontRightZ;
        public const int FrontX = (int)V1.FrontX;
        public const int BackX = (int)V1.BackX;
        public const int MiddleY = (int)V1.MiddleY;
        public const int Reserved3 = (int)V1.Reserved3;
        
        /// <summary>
        /// The order is FrontLeftZ, FrontRightZ, BackLeftZ, BackRightZ, FrontX, BackX, MiddleY,
        /// which is {4, 5, 2, 3, 6, 7, 8}. The lookup below maps to positions in this order, not to
        /// numeric order.
        /// </summary>
        public static IReadOnlyList<int> AllChannels { get; } = (new List<int>() { FrontLeftZ, FrontRightZ, 
            BackLeftZ, BackRightZ, FrontX, BackX, MiddleY }).AsReadOnly();
        
        /// <summary>
        /// Entry c is the position of channel c in AllChannels, or -1 if c is absent. With Max = 8
        /// there are 9 entries: [-1, -1, 2, 3, 0, 1, 4, 5, 6]. Reserved3 (9) lies past the end, so
        /// indexing it throws instead of giving -1.
        /// </summary>
        public static IReadOnlyList<int> AllChannelsLookup { get; } = Enumerable
            .Range(0, AllChannels.Max() + 1)
            .Select(v => AllChannels.IndexOf(v))
            .ToList()
            .AsReadOnly();
        
        public static int NumChannels => AllChannels.Count;

        private static readonly IReadOnlyList<int> _verticalChannels = new List<int>() { FrontLeftZ, 
            FrontRightZ, BackLeftZ, BackRightZ }.AsReadOnly();

        public static IReadOnlyList<int> VerticalChannelIndices => _verticalChannels;
        
        /// <summary>
        /// Each call builds a new list from HorizontalChannels, so callers get their own copy,
        /// while HorizontalChannels returns the shared read-only list.
        /// </summary>
        public static IReadOnlyList<int> HorizontalChannelIndices => HorizontalChannels.ToList();
        
        public static IReadOnlyList<int> HorizontalChannels { get; } = new List<int>() { FrontX, BackX, MiddleY }.AsReadOnly();
    
        public static IReadOnlyList<int> ReservedChannels { get; } = new List<int>() { Reserved, Reserved2, Reserved3 }.AsReadOnly();
        /// <summary>
        /// Returns the constant's name for each of the ten V1 channel numbers, reserved ones
        /// included; any other number throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetChannelName(int channelIndex)
        {
            switch (channelIndex)
            {
                case Reserved:
                    return nameof(Reserved);
                case Reserved2:
                    return nameof(Reserved2);
                case BackLeftZ:
                    return nameof(BackLeftZ);
                case BackRightZ:
                    return nameof(BackRightZ);
                case FrontLeftZ:
                    return nameof(FrontLeftZ);
                case FrontRightZ:
                    return nameof(FrontRightZ);
                case FrontX:
                    return nameof(FrontX);
                case BackX:
                    return nameof(BackX);
                case MiddleY:
                    return nameof(MiddleY);
                case Reserved3:
                    return nameof(Reserved3);
                default:
                    throw new ArgumentOutOfRangeException(nameof(channelIndex), $"No channel with index");
            }
        }

        /// <summary>
        /// These ranges hard-code the V1 enum values: 2 to 5 are the Z channels, 6 to 8 the
        /// horizontal ones, and 0, 1 and 9 the reserved ones. They have to change together with the
        /// enum.
        /// </summary>
        public static bool IsVertical(int channel) => channel >= 4 && channel <= 5 || channel >= 2 && channel <= 3;
        
        public static bool IsHorizontal(int channel) => channel >= 6 && channel <= 8;
        
        public static bool IsReserved(int channel) => channel >= 0 && channel <= 1 || channel == 9;
    }
    
    /// <summary>
    /// Channel numbers for the V2 layout, with forces Fx to Fz at 0 to 2 and torques Mx to Mz at 3
    /// to 5.
    /// </summary>
    public static class V2Indices
    {
        public const int Fx = (int)V2.Fx;
        public const int Fy = (int)V2.Fy;
        public const int Fz = (int)V2.Fz;
        public const int Mx = (int)V2.Mx;
        public const int My = (int)V2.My;
        public const int Mz = (int)V2.Mz;
        
        // Names the simulated force plate (110) uses: channel count and the first plate's force/torque channels.
        public const int NumChannels = 6;
        public const int Force1_X = Fx;
        public const int Force1_Y = Fy;
        public const int Force1_Z = Fz;
        public const int Torque1_X = Mx;
        public const int Torque1_Y = My;
        public const int Torque1_Z = Mz;
        
        public static IReadOnlyList<int> AllChannels { get; } = (new List<int>() { Fx, Fy, Fz, Mx, My, Mz }).AsReadOnly();
        
        /// <summary>
        /// Since each V2 channel number equals its position, the channel list itself works as the
        /// lookup: entry i is i.
        /// </summary>
        public static IReadOnlyList<int> AllChannelsLookup { get; } = AllChannels;
        
        public static string GetChannelName(int channelIndex)
        {
            switch (channelIndex)
            {
                case Fx:
                    return nameof(Fx);
                case Fy:
                    return nameof(Fy);
                case Fz:
                    return nameof(Fz);
                case Mx:
                    return nameof(Mx);
                case My:
                    return nameof(My);
                case Mz:
                    return nameof(Mz);
                default:
                    throw new ArgumentOutOfRangeException($"No channel with index: {channelIndex}");
            }
        }
    }
}
