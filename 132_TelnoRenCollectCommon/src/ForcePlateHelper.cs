/*
 * Maps the numbered channels of a force plate to names and sorts them into vertical, horizontal
 * and reserved groups. Enum order fixes each channel's index: Reserved is 0, Reserved2 is 1,
 * BackLeftZ through MiddleY run from 2 to 8, and Reserved3 is 9. The int-based checks compare
 * against those indexes. The static lists, the checks and the switch in IsInverted each repeat the
 * same grouping, so adding or moving a channel means updating all of them.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Collect.Common
{
	public class ForcePlateHelper
	{
		/// <summary>
		/// Member order sets each channel's int index, so reordering changes what the int-based
		/// checks and GetChannelName(int) accept.
		/// </summary>
		public enum Channels
		{
			[TelnoRen.Common.Interfaces.StringValueAttribute("Reserved")]
			Reserved = 0,
            [TelnoRen.Common.Interfaces.StringValueAttribute("Reserved 2")]
            Reserved2,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Back left Z")]
            BackLeftZ,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Back right Z")]
            BackRightZ,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Front left Z")]
            FrontLeftZ,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Front right Z")]
            FrontRightZ,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Front X")]
            FrontX,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Back X")]
            BackX,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Middle Y")]
            MiddleY,
			[TelnoRen.Common.Interfaces.StringValueAttribute("Reserved 3")]
			Reserved3
		}

        /// <summary>
        /// Holds the four Z channels in front-then-back order, which differs from their enum order.
        /// </summary>
        private static readonly IEnumerable<Channels> m_VerticalChannels = new List<Channels>
                                  {
                                      Channels.FrontLeftZ,
                                      Channels.FrontRightZ,
                                      Channels.BackLeftZ,
                                      Channels.BackRightZ
                                  };

        /// <summary>
        /// Holds the X and Y channels, the same set IsInverted reports as true.
        /// </summary>
        private static readonly IEnumerable<Channels> m_HorizontalChannels = new List<Channels>
                                  {
                                      Channels.FrontX,
                                      Channels.BackX,
                                      Channels.MiddleY
                                  };

        /// <summary>
        /// Holds the vertical channels, then the horizontal ones, leaving out the three reserved
        /// members: seven of ten.
        /// </summary>
        private static readonly IEnumerable<Channels> m_AllChannels = new List<Channels>
                                                                      {
                                                                          Channels.FrontLeftZ,
                                                                          Channels.FrontRightZ,
                                                                          Channels.BackLeftZ,
                                                                          Channels.BackRightZ,
                                                                          Channels.FrontX,
                                                                          Channels.BackX,
                                                                          Channels.MiddleY
                                                                      };
        static ForcePlateHelper()
        {
 
        }

        public static int NumChannels
        {
            get
            {
                // Counts every enum member, reserved ones included, so this gives 10 rather than
                // the seven in AllChannels.
                return Enum.GetNames(typeof (Channels)).Length;
            }
        }

        public static IEnumerable<Channels> VerticalChannels
        {
            get
            {
                return m_VerticalChannels;
            }
        }

        public static IEnumerable<Channels> HorizontalChannels
        {
            get
            {
                return m_HorizontalChannels;
            }
        }

        public static IEnumerable<Channels> AllChannels
        {
            get
            {
                return m_AllChannels;
            }
        }


        /// <summary>
        /// Takes a raw index, so only 2 to 5 give true; negatives or values past the enum give
        /// false.
        /// </summary>
        public static bool IsVertical(int channel)
        {
            return ((int) Channels.FrontLeftZ == channel ||
                    (int) Channels.FrontRightZ == channel ||
                    (int) Channels.BackLeftZ == channel ||
                    (int) Channels.BackRightZ == channel);
        }

        /// <summary>
        /// True only for indexes 6, 7 and 8.
        /// </summary>
        public static bool IsHorizontal(int channel)
        {
            return ((int) Channels.FrontX == channel ||
                    (int) Channels.BackX == channel ||
                    (int) Channels.MiddleY == channel);
        }

        /// <summary>
        /// True only for 0, 1 and 9; an index such as 12 is neither reserved, vertical nor
        /// horizontal.
        /// </summary>
        public static bool IsReserved(int channel)
        {
            return ((int) Channels.Reserved == channel ||
                    (int) Channels.Reserved2 == channel ||
                    (int) Channels.Reserved3 == channel);
        }


        public static string GetChannelName(int channelIndex)
        {
            // The cast has no range check, so an index such as 12 passes on as an undefined
            // Channels value.
            return GetChannelName((Channels)channelIndex);
        }

        public static string GetChannelName(Channels channel)
        {
            // Enum.GetName gives the identifier, such as BackLeftZ, not the StringValue text "Back
            // left Z", and null for an undefined value.
            return Enum.GetName(typeof(Channels), channel);
        }

        /// <summary>
        /// Reserved and vertical channels fall to the default and return false.
        /// </summary>
        public static bool IsInverted(Channels channel)
        {
            switch(channel)
            {
                case Channels.FrontX:
                case Channels.BackX:
                case Channels.MiddleY:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }
    }
}
