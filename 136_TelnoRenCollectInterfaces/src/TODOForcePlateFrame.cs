/*
 * Plain frame of channel values with a timestamp and the unit they use.
 */
using System;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces
{
    public class TODOForcePlateFrame
    {
        public double[] ChannelData;
        public TimeSpan Time;
        public SIUnitTypes Unit;
    }
}
